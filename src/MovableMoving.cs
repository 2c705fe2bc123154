namespace Evnonex
{
    /// <summary>
    /// One way of moving an actor, run by its moving unit (IMovableActor.RunMoving) each frame
    /// while the unit may move. The unit lets it go when it is done or closed.
    /// </summary>
    public abstract class MovableMoving : ClosableBase, IUpdateTime
    {
        public IMovableActor Movable { get; protected set; }

        public bool IsDone { get; protected set; }

        public virtual void Init(IMovableActor movable)
        {
            Movable = movable;
            IsDone = false;
        }

        public abstract void UpdateTime(float delta);

        protected override void DoClose()
        {
            Movable = null;
        }
    }
}
