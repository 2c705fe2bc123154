namespace Evnonex
{
    /// <summary>
    /// A runner started once with its model: Run stores the model, marks the runner running and
    /// calls DoRun. Close drops the model and stops it.
    /// </summary>
    public abstract class SimpleRunner<T> : IClosable where T : class
    {
        public T Model { get; protected set; }

        public bool IsRunning { get; protected set; }

        public virtual void Close()
        {
            IsRunning = false;
            Model = null;
        }

        public void Run(T model)
        {
            Model = model;
            IsRunning = true;
            DoRun();
        }

        protected abstract void DoRun();
    }
}
