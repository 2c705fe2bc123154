/*
 * Holds a list of issue cells and physics options for a vector field build, obtained through
 * CacheManager. Get asks WarmUpLightPool for two instances, passing a factory that creates them
 * and a callback that closes them. It then claims one and empties its issueCells before returning
 * it.
 */
using System.Collections.Generic;

namespace Evnonex
{
    public class VectorFieldBuildingInfo : ClosableBase
    {
        public struct IssueCell
        {
            public int xindex;
            public int yindex;
            public VectorField.CellTypes type;
        }

        public bool usePhysics;
        public int collisionMask;
        public List<IssueCell> issueCells;

        protected VectorFieldBuildingInfo()
        {
            issueCells = new List<IssueCell>(36);
        }

        public static VectorFieldBuildingInfo Get()
        {
            CacheManager.Shared.WarmUpLightPool<VectorFieldBuildingInfo>(2, (count, result) =>
            {
                for (int i = 0; i < count; i++)
                {
                    result.Add(new VectorFieldBuildingInfo());
                }
            }, o => { (o as VectorFieldBuildingInfo).Close(); });

            var claim = CacheManager.Shared.ClaimLightPoolItem<VectorFieldBuildingInfo>();
            // Clearing makes a claimed item start empty; it would throw on an item that had been
            // closed, since DoClose sets issueCells to null.
            claim.issueCells.Clear();

            return claim;
        }

        protected override void DoClose()
        {
            issueCells = null;
        }
    }
}
