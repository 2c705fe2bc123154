/*
 * Carries caller-defined extra data with a damage, an integer and an object, whose reference is
 * copied from Damage into each HitContext.
 */
namespace Evnonex
{
    public struct DamageUserData
    {
        public int intData;

        public object objData;

        public T GetObjData<T>()
        {
            return (T)objData;
        }

        public void Clear()
        {
            intData = 0;
            objData = null;
        }

        public void CopyFrom(ref DamageUserData src)
        {
            intData = src.intData;
            objData = src.objData;
        }
    }
}
