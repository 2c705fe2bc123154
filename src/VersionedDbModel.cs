using Newtonsoft.Json;

namespace CCK.DB
{
	/// <summary>
	/// Reads only the version stamp of a stored record, before the record itself is read.
	/// </summary>
	public class VersionedDbModel
	{
		[JsonProperty("version")] public int version;
	}
}
