// Stand-in of the host framework's service layer: a service runs DoExecute with its caller's
// arguments; an asynchronous service runs BeforeRun, its loop, then AfterRun.
using System;
using ArchitectureLayer.Architecture;

namespace ArchitectureLayer.Services
{
    public interface IServiceOwner
    {
        IKernel Kernel { get; }
    }

    public enum ErrorLevel
    {
        ERROR_USER_INFO,
        MANDATORY_ERROR
    }

    public abstract class Service
    {
        protected readonly IKernel kernel;
        protected readonly IServiceOwner owner;

        protected Service(string id, IServiceOwner owner)
        {
            Id = id;
            this.owner = owner;
            kernel = owner == null ? null : owner.Kernel;
        }

        public string Id { get; private set; }

        public virtual bool BeforeRun(params object[] arguments)
        {
            return true;
        }

        public virtual object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[] { !interupted };
        }

        /// <summary>Ends the service (EndSynchronousDeviceService).</summary>
        public virtual void End()
        {
        }
    }

    public abstract class SynchronousService : Service
    {
        protected SynchronousService(string id, IServiceOwner owner) : base(id, owner)
        {
        }

        public object[] Execute(params object[] arguments)
        {
            return DoExecute(arguments);
        }

        protected abstract object[] DoExecute(params object[] arguments);
    }

    /// <summary>A service the host starts on its own thread: Run blocks until the loop ends.</summary>
    public abstract class AsynchronousService : Service
    {
        protected AsynchronousService(string id, IServiceOwner owner) : base(id, owner)
        {
        }

        public object[] Run(params object[] arguments)
        {
            if (!BeforeRun(arguments))
            {
                return AfterRun(true, arguments);
            }
            bool interupted = Loop();
            return AfterRun(interupted, arguments);
        }

        /// <summary>Runs until the end; true when a stop request ended it.</summary>
        protected abstract bool Loop();

        public abstract void RequestStop();
    }
}
