namespace Evnonex
{
	/// <summary>
	/// A servant the user owns, with its level.
	/// </summary>
	public class ServantInstanceModel : InstanceDbModel
	{
		/// <summary>
		/// 변경이 있을 때마다 1씩 늘린다.
		/// </summary>
		public const int kVERSION = 0;

		public int level = 1;
	}
}
