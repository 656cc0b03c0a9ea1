/*
 * Registers the candidate device modules for an ATV Lift drive topology: one module for each drive
 * firmware and mode combination, one for each option card type in each of two slots, and one for
 * each encoder board hardware type. Each module pairs a topology id and the DeviceModuleToLoad
 * attribute path it belongs under with a TopologyConfiguration. That configuration is built from
 * attribute paths and value lists taken from the static tables. RegisterTopologyData drives the
 * whole sequence and appends to the inherited topologyModulesList. It ends by calling
 * BeforeExecute, which fills in the drive's standard-mode attribute from the application's switch
 * mode when that attribute is still empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ATV71SystemCommonServices.Topology
{
    /// <summary>
    /// Specialises the base module-selection service with ATV Lift tables. All state it adds is
    /// static and read-only, and registration writes only to the inherited topologyModulesList.
    /// </summary>
    internal class ATVLIFTGetDevicesModulesToLoad : DD.SysDev.System.GetDevicesModulesToLoad
    {
        const string _TemporaryIdentificationParameterPath = @"MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|";
        /// <summary>
        /// Every {0} is replaced by the same device id, so with "Drive" this becomes
        /// MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference. The reference,
        /// version and standard-mode templates differ only in their final ATB segment.
        /// </summary>
        const string _TemporaryReferenceAttributePath = @"MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Reference";
        const string _TemporaryVGPAttributePath = @"MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Version";
        const string _TemporaryStandarModeAttributePath = @"MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_IsStandardMode";
        
        /// <summary>
        /// {0} is the device id, so for the drive this becomes
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|ATB#DeviceModuleToLoad, the single path that
        /// all four drive modules share.
        /// </summary>
        const string _DriveModuleToLoadAttributePath = @"MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|ATB#DeviceModuleToLoad";
        /// <summary>
        /// Values written to standard-mode attributes: "YES" marks a standard variant and "NO" an
        /// expert one. BeforeExecute and the default in topologyPair both rely on these.
        /// </summary>
        const string STANDARD_MODE = "YES";
        const string EXPERT_MODE = "NO";

        /// <summary>
        /// {0} is the drive id and {1} the board id (RsxOB1, RsxOB2 or RsxEB), so the slot 1 card
        /// type expands to
        /// ...CFG#Drive_Temp|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType.
        /// </summary>
        const string _OptionBoardCardTypeAttributePath = @"MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_CardType";
        const string _OptionBoardStandardModeAttributePath = @"MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_IsStandardMode";
        const string _OptionBoardModuleToLoadAttributePath = @"MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|ATB#DeviceModuleToLoad";

        /// <summary>
        /// Encoder paths follow the same two-level pattern with {1} = RsxEB. The module-to-load
        /// template here yields the same string as the option board one.
        /// </summary>
        const string _EncoderBoardHardwareTypeAttributePath = @"MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_HardwareType";
        const string _EncoderBoardModuleToLoadAttributePath = @"MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|ATB#DeviceModuleToLoad";

        /// <summary>
        /// Substituted for {0} in every drive-level template and used as the parent level in every
        /// board template.
        /// </summary>
        const string _AtvLiftDrivePathId = @"Drive";

        public ATVLIFTGetDevicesModulesToLoad(DD.SysDev.Architecture.IDeviceBrick serviceOwner) : base(serviceOwner)
        {
        }

        /// <summary>
        /// Version strings listed under the drive version attribute. V5.3 and V5.4 each get one
        /// expert module and one standard module in driveTab.
        /// </summary>
        private const string Drive_V53_VERSION = "V5.3IEXX";
        private const string Drive_V54_VERSION = "V5.4IEXX";

        /// <summary>
        /// These hold the same values as EXPERT_MODE and STANDARD_MODE respectively.
        /// </summary>
        private const string DriveAtvLift_IsStandardMode = "NO";
        private const string DriveAtvLift_BasicMode = "YES";



        /// <summary>
        /// Links a drive topology id to the static method that builds its parameter list. The
        /// method runs only when RegisterDriveTopologyData invokes it, not when driveTab is
        /// initialised.
        /// </summary>
        private struct drivePair
        {
            public string topologyId;

            public delegate IEnumerable DriveConfiguration();

            public DriveConfiguration driveConfigurationMethod;

            public drivePair(string topologyId, DriveConfiguration driveConfigurationMethod)
            {
                this.topologyId = topologyId;
                this.driveConfigurationMethod = driveConfigurationMethod;
            }
        };

        /// <summary>
        /// Four drive modules: V5.3 and V5.4, each in a plain form and a .Standard form. Only
        /// delegates are stored here, so DriveAtvLift_Reference, which is declared after this
        /// array, is already set by the time the methods run.
        /// </summary>
        private static readonly drivePair[] driveTab =
        {
            new drivePair("AtvLiftDtm.Drive.V5.3IEXX", DriveV53), new drivePair("AtvLiftDtm.Drive.V5.4IEXX", DriveV54),
            new drivePair("AtvLiftDtm.Drive.V5.3IEXX.Standard", DriveV53_Standard), new drivePair("AtvLiftDtm.Drive.V5.4IEXX.Standard", DriveV54_Standard)
        };
     
        /// <summary>
        /// Ten references shared by every drive module, so the four modules differ only in version
        /// and mode.
        /// </summary>
        private static readonly List<string> DriveAtvLift_Reference = new List<string>
        {   "ATV71LD27M3Z", "ATV71LD33M3Z", "ATV71LD54M3Z", "ATV71LD66M3Z",
            "ATV71LD10N4Z", "ATV71LD14N4Z", "ATV71LD17N4Z", "ATV71LD27N4Z", "ATV71LD33N4Z", "ATV71LD48N4Z"
        };

        

        /// <summary>
        /// Board table entry holding a topology id, a card or hardware type code as a string, and a
        /// mode. The mode stays EXPERT_MODE ("NO") unless the three-argument constructor supplies
        /// one.
        /// </summary>
        private class topologyPair
        {
            public string topologyId;
            public string cardType;
            public string standardMode = EXPERT_MODE;

            public topologyPair(string topo, string cardType)
            {
                topologyId = topo;
                this.cardType = cardType;
            }

            public topologyPair(string topo, string cardType, string isStandardMode)
            {
                topologyId = topo;
                this.cardType = cardType;
                standardMode = isStandardMode;
            }
        }

        /// <summary>
        /// Each card type from CCLink onward appears twice: once with the default "NO" mode and
        /// once as .Standard with "YES", so the two entries of a pair differ only in their mode
        /// value. None, BasicIO and ExtendedIO have only the "NO" form. 14 + 11 = 25 entries.
        /// </summary>
        private static readonly topologyPair[] OptionBoardsTab =
        {
            new topologyPair("RsxDtm.OB.None.v1", "0"),
            new topologyPair("RsxDtm.OB.BasicIO.v1", "5"),
            new topologyPair("RsxDtm.OB.CCLink.v1", "21"),
            new topologyPair("RsxDtm.OB.DeviceNet.v1", "18"),
            new topologyPair("RsxDtm.OB.Ethernet.v1", "16"),
            new topologyPair("RsxDtm.OB.EthernetIP.v1", "20"),
            new topologyPair("RsxDtm.OB.ExtendedIO.v1", "6"),
            new topologyPair("RsxDtm.OB.FIPIO301.v1", "1010"),
            new topologyPair("RsxDtm.OB.FIPIO311.v1", "10"),
            new topologyPair("RsxDtm.OB.InterbusS.v1", "14"),
            new topologyPair("RsxDtm.OB.ModbusPlus.v1", "12"),
            new topologyPair("RsxDtm.OB.PLC.v1", "71"),
            new topologyPair("RsxDtm.OB.ProfibusDP.v1", "15"),
            new topologyPair("RsxDtm.OB.UnitelWay.v1", "11"),
            new topologyPair("RsxDtm.OB.CCLink.v1.Standard", "21", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.DeviceNet.v1.Standard", "18", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.Ethernet.v1.Standard", "16", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.EthernetIP.v1.Standard", "20", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.FIPIO301.v1.Standard", "1010", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.FIPIO311.v1.Standard", "10", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.InterbusS.v1.Standard", "14", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.ModbusPlus.v1.Standard", "12", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.PLC.v1.Standard", "71", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.ProfibusDP.v1.Standard", "15", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.UnitelWay.v1.Standard", "11", STANDARD_MODE),
        };

        /// <summary>
        /// Slot ids are formatted into this pattern, giving RsxOB1 and RsxOB2.
        /// </summary>
        private const string OptionBoardPathId = @"RsxOB{0}";
        private const string OptionBoardSlot1Id = @"1";
        private const string OptionBoardSlot2Id = @"2";

        /// <summary>
        /// The second value is the hardware type code. No entry sets a mode, so each keeps "NO",
        /// which EncoderBoard does not read.
        /// </summary>
        private static readonly topologyPair[] EncoderBoardsTab =
        {
            new topologyPair("RsxDtm.EB.None.v1", "0"),
            new topologyPair("RsxDtm.EB.OpenCollector12V.v1", "4"),
            new topologyPair("RsxDtm.EB.OpenCollector15V.v1", "3"),
            new topologyPair("RsxDtm.EB.PushPull12V.v1", "7"),
            new topologyPair("RsxDtm.EB.PushPull15V.v1", "6"),
            new topologyPair("RsxDtm.EB.PushPull24V.v1", "2"),
            new topologyPair("RsxDtm.EB.RS422_5V.v1", "1"),
            new topologyPair("RsxDtm.EB.RS422_5V_ESIM.v1", "10"),
            new topologyPair("RsxDtm.EB.RS422_15V.v1", "5"),
            new topologyPair("RsxDtm.EB.Resolver.v1", "8"),
            new topologyPair("RsxDtm.EB.Universal.v1", "9")
        };

        private const string EncoderBoardPathId = @"RsxEB";

        /// <summary>
        /// Appends the drive modules, then slot 1, slot 2 and the encoder modules: 4 + 25 + 25 + 11
        /// = 65 entries per call. Nothing here clears the list first.
        /// </summary>
        protected override void RegisterTopologyData()
        {
            RegisterDriveTopologyData();

            RegisterOptionBoardTopologyData(OptionBoardSlot1Id);
            RegisterOptionBoardTopologyData(OptionBoardSlot2Id);

            RegisterEncoderBoardTopologyData();

            // Applies the standard-mode default once registration is done; the bool result is not
            // used here.
            BeforeExecute();
        }

        /// <summary>
        /// Defaults the drive's Drive_IsStandardMode attribute from the applicative SwitchMode
        /// state, then defers to the base. Nothing changes when systemDevice is null, when either
        /// attribute is missing, or when the mode already has a value, so a value set earlier is
        /// never overwritten.
        /// </summary>
        public override bool BeforeExecute()
        {
            if (systemDevice != null)
            {
                ParametersManager.Valorizations.Attributes.IAttribute attr =
                    systemDevice.ExtraDataParametersManager.GetAttribute(
                        "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SwitchMode");
              
                ParametersManager.Valorizations.Attributes.IAttribute standardmodeattribute =
                    systemDevice.ParametersManager.GetAttribute(
                        "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode");
                if ((attr != null) && (standardmodeattribute != null))
                {
                    // Only an empty value is replaced. For example, SwitchMode "EXPERT_ONLY" gives
                    // "NO", and any other SwitchMode value, including empty, gives "YES".
                    if (standardmodeattribute.AsString() == string.Empty)
                    {
                        string attrValue = attr.AsString();

                        if (attrValue == "EXPERT_ONLY")
                        {
                            standardmodeattribute.ChangeFrom(this, EXPERT_MODE);
                        }
                        else
                        {
                            standardmodeattribute.ChangeFrom(this, STANDARD_MODE);
                        }
                    }
                }
            }
            // Runs whether or not the default was applied, and its result becomes this method's
            // result.
            return base.BeforeExecute();
        }

        /// <summary>
        /// Each delegate is invoked at this point, so every drive module gets its own freshly built
        /// parameter list under the shared selection path.
        /// </summary>
        private void RegisterDriveTopologyData()
        {
            string attributePath = string.Format(CultureInfo.InvariantCulture, _DriveModuleToLoadAttributePath,
                                                 _AtvLiftDrivePathId);
            foreach (drivePair pair in driveTab)
            {
                topologyModulesList.Add(new TopologyModule(pair.topologyId,
                                                           attributePath,

                                                           new TopologyConfiguration(pair.driveConfigurationMethod())));
            }
        }

        /// <summary>
        /// Slot "1" and slot "2" register the same 25 topology ids under different RsxOB1 and
        /// RsxOB2 paths. The three-argument OptionBoard is used, so the table's mode always becomes
        /// a parameter.
        /// </summary>
        private void RegisterOptionBoardTopologyData(string slotId)
        {
            string optionBoardPathId = string.Format(CultureInfo.InvariantCulture, OptionBoardPathId, slotId);
            string attributePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardModuleToLoadAttributePath,
                                                 _AtvLiftDrivePathId, optionBoardPathId);
            foreach (topologyPair pair in OptionBoardsTab)
            {
                TopologyConfiguration configuration = new TopologyConfiguration(OptionBoard(slotId, pair.cardType, pair.standardMode));
                topologyModulesList.Add(new TopologyModule(pair.topologyId, attributePath, configuration));
            }
        }

        /// <summary>
        /// Reuses the option board module-to-load template with RsxEB as the board id, giving
        /// ...CFG#Drive_Temp|CFG#RsxEB_Temp|ATB#DeviceModuleToLoad.
        /// </summary>
        private void RegisterEncoderBoardTopologyData()
        {
            string attributePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardModuleToLoadAttributePath,
                                                 _AtvLiftDrivePathId, EncoderBoardPathId);
            foreach (topologyPair pair in EncoderBoardsTab)
            {
                TopologyConfiguration configuration = new TopologyConfiguration(EncoderBoard(pair.cardType));
                topologyModulesList.Add(new TopologyModule(pair.topologyId, attributePath, configuration));
            }
        }

        /// <summary>
        /// This property and the two below it format their template again on every read, each time
        /// with the drive id.
        /// </summary>
        private static string _DriveAtvLift_ReferencePath
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, _TemporaryReferenceAttributePath,
                                      _AtvLiftDrivePathId);
            }
        }

        private static string _DriveAtvLift_VGPPath
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, _TemporaryVGPAttributePath,
                                      _AtvLiftDrivePathId);
            }
        }

        private static string _DriveAtvLift_StandardModePath
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, _TemporaryStandarModeAttributePath,
                                      _AtvLiftDrivePathId);
            }
        }

        private static IEnumerable DriveV53()
        {
            return DriveVxx(DriveAtvLift_Reference, new List<string> { Drive_V53_VERSION }, new List<string> { EXPERT_MODE });
        }

        private static IEnumerable DriveV53_Standard()
        {
            return DriveVxx(DriveAtvLift_Reference, new List<string> { Drive_V53_VERSION }, new List<string> { STANDARD_MODE });
        }

        private static IEnumerable DriveV54()
        {
            return DriveVxx(DriveAtvLift_Reference, new List<string> { Drive_V54_VERSION }, new List<string> { EXPERT_MODE });
        }

        private static IEnumerable DriveV54_Standard()
        {
            return DriveVxx(DriveAtvLift_Reference, new List<string> { Drive_V54_VERSION }, new List<string> { STANDARD_MODE });
        }

        /// <summary>
        /// Builds three drive identification parameters, each pairing a path with its value list:
        /// references, version and mode. The same DriveAtvLift_Reference list is passed in by every
        /// caller.
        /// </summary>
        private static IEnumerable DriveVxx(List<string> localDriveAtvLift_Reference, List<string> localDriveAtvLift_VGP, List<string> localDriveAtvLift_standardMode)
        {
            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            topologyDatas.Add(new TopologyParameter(_DriveAtvLift_ReferencePath, localDriveAtvLift_Reference));
            topologyDatas.Add(new TopologyParameter(_DriveAtvLift_VGPPath, localDriveAtvLift_VGP));
            topologyDatas.Add(new TopologyParameter(_DriveAtvLift_StandardModePath, localDriveAtvLift_standardMode));
            return topologyDatas;
        }

        /// <summary>
        /// Builds a reference parameter at the fixed Drive_Reference_VHP path plus the usual
        /// version parameter. Unlike DriveVxx, it adds no mode parameter.
        /// </summary>
        private static IEnumerable DriveVHP(List<string> localDriveAtvLift_Reference, List<string> localDriveAtvLift_VGP)
        {
            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            topologyDatas.Add(new TopologyParameter(
                                  @"MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_VHP",
                                  localDriveAtvLift_Reference));
            topologyDatas.Add(new TopologyParameter(_DriveAtvLift_VGPPath, localDriveAtvLift_VGP));
            return topologyDatas;
        }

        /// <summary>
        /// Same shape as DriveVHP, but the reference goes to the Drive_Reference_WaterC path.
        /// </summary>
        private static IEnumerable DriveWaterColled(List<string> localDriveAtvLift_Reference, List<string> localDriveAtvLift_VGP)
        {
            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            topologyDatas.Add(new TopologyParameter(
                                  @"MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_WaterC",
                                  localDriveAtvLift_Reference));
            topologyDatas.Add(new TopologyParameter(_DriveAtvLift_VGPPath, localDriveAtvLift_VGP));
            return topologyDatas;
        }

        /// <summary>
        /// Same shape as DriveVHP, but the reference goes to the Drive_Reference_Size5A path and
        /// the second list is passed as the version values.
        /// </summary>
        private static IEnumerable DriveSize5A(List<string> localDriveAtvLift_Reference,
                                               List<string> localDriveAtvLift_firmwareVersion)
        {
            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            topologyDatas.Add(
                new TopologyParameter(
                    @"MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_Size5A",
                    localDriveAtvLift_Reference));
            topologyDatas.Add(new TopologyParameter(_DriveAtvLift_VGPPath, localDriveAtvLift_firmwareVersion));
            return topologyDatas;
        }

        /// <summary>
        /// Two-argument form: yields only the card type parameter for the given slot, with no mode
        /// parameter.
        /// </summary>
        private static IEnumerable OptionBoard(string slotId, string cardTypeId)
        {
            List<string> cardType =
                new List<string>
                    {
                        cardTypeId
                    };


            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            string optionBoardPathId = string.Format(CultureInfo.InvariantCulture, OptionBoardPathId, slotId);
            string cardTypePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardCardTypeAttributePath, _AtvLiftDrivePathId,
                                                optionBoardPathId);
            topologyDatas.Add(new TopologyParameter(cardTypePath, cardType));

            return topologyDatas;
        }

        /// <summary>
        /// Yields the card type and standard-mode parameters for one slot. For example, slot "2",
        /// card "15" and mode "YES" give RsxOB2_CardType = [15] and RsxOB2_IsStandardMode = [YES].
        /// </summary>
        private static IEnumerable OptionBoard(string slotId, string cardTypeId, string localDriveAtvLift_standardMode)
        {
            List<string> cardType =
                new List<string>
                    {
                        cardTypeId
                    };

            List<string> localDriveAtvLift_StandardMode = new List<string>
                                                       {
                                                       localDriveAtvLift_standardMode
                                                       };

            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            string optionBoardPathId = string.Format(CultureInfo.InvariantCulture, OptionBoardPathId, slotId);
            string cardTypePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardCardTypeAttributePath, _AtvLiftDrivePathId,
                                                optionBoardPathId);
            string standardModePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardStandardModeAttributePath, _AtvLiftDrivePathId,
                                                optionBoardPathId);
            topologyDatas.Add(new TopologyParameter(cardTypePath, cardType));
            topologyDatas.Add(new TopologyParameter(standardModePath, localDriveAtvLift_StandardMode));

            return topologyDatas;
        }

        /// <summary>
        /// Yields a single parameter: the hardware type code at the RsxEB_HardwareType path, for
        /// example "8" for the resolver entry.
        /// </summary>
        private static IEnumerable EncoderBoard(string hardwareTypeId)
        {
            List<string> cardType =
                new List<string>
                    {
                        hardwareTypeId
                    };

            List<TopologyParameter> topologyDatas = new List<TopologyParameter>();
            string cardTypePath = string.Format(CultureInfo.InvariantCulture, _EncoderBoardHardwareTypeAttributePath,
                                                _AtvLiftDrivePathId, EncoderBoardPathId);
            topologyDatas.Add(new TopologyParameter(cardTypePath, cardType));

            return topologyDatas;
        }
    }
}
