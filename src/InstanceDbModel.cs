using System;
using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A record the user owns (a hero, a weapon, a servant), saved through VkDB under its own key
	/// and pointing at the base model it was made from.
	/// </summary>
	public class InstanceDbModel : DbModel
	{
		/// <summary>
		/// Stamped from the subclass's kVERSION by VkDB.SaveInstanceDB.
		/// </summary>
		[JsonProperty("version")] public int version;

		[JsonProperty("base")] public string BaseModelKey { get; set; }

		/// <summary>
		/// A new instance of the base model, under a key of its own, e.g. "SWORD#1f0c...".
		/// </summary>
		public static T CreateNew<T>(IDbModel base_model) where T : InstanceDbModel, new()
		{
			var model = new T();
			model.BaseModelKey = base_model.GetDbKey();
			model.DbKey = $"{model.BaseModelKey}#{Guid.NewGuid():N}";
			return model;
		}

		public T GetBaseModel<T>() where T : IDbModel => BaseModelKey.GetKeyedModel<T>();

		protected override void DoClose()
		{
			BaseModelKey = null;
			base.DoClose();
		}
	}
}
