/*
 * Loader service that answers every call with the single protocol identifier "MB_UMAS", whatever
 * arguments it receives.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

namespace ATV71SystemCommonServices.Loader
{
    public class LoaderGetProtocolID : ArchitectureLayer.Services.SynchronousService
    {
		// 'ID' must be in uppercase letter to simplify implementation ProtocoleID
        public LoaderGetProtocolID(IArchitectureElement serviceOwner)
            : base("LoaderGetProtocolID", (IServiceOwner)serviceOwner)
        {
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = new object[] { "MB_UMAS" };
            return result;
        }
    }
}
