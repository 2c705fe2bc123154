/*
 * Checks the data layer: a weapon instance record saved and loaded through VkDB comes back equal,
 * and the "@" field picks a record's class.
 */
using Evnonex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evnonex.Tests
{
	/// The bundled data as the game reads it: instance records saved and loaded through VkDB, and
	/// LocalDataLoader's "@" type field.
	public class DataTests
	{
		[Fact]
		public void SavedInstanceModelLoadsBackEqual()
		{
			TestGame.Start();
			var weapon = "SWORD-02".GetKeyedModel<WeaponModel>();
			var saved = InstanceDbModel.CreateNew<WeaponInstanceDbModel>(weapon);
			saved.level = 4;
			VkDB.SaveInstanceDB(saved);

			var loaded = saved.GetDbKey().LoadInstanceDB<WeaponInstanceDbModel>();

			// A separate object comes back, so the checks below compare stored values, not one
			// shared reference.
			Assert.NotSame(saved, loaded);
			Assert.Equal(saved.GetDbKey(), loaded.GetDbKey());
			Assert.Equal("SWORD-02", loaded.BaseModelKey);
			Assert.Equal(4, loaded.level);
			Assert.Equal(saved.ToJsonString(true), loaded.ToJsonString(true));
		}

		[Fact]
		public void TypeFieldPicksTheSubclassAndABadTypeIsSkipped()
		{
			TestGame.Start();
			var good = JObject.Parse("{'@':'AiActorBaseModel', 'key':'TEST-GOOD@MON', 'hateScale':2.5}");
			var bad = JObject.Parse("{'@':'NoSuchModel', 'key':'TEST-BAD@MON'}");

			Assert.True(LocalDataLoader.TryParseObjectModel(good, true, out object model));
			Assert.IsType<AiActorBaseModel>(model);
			var stored = "TEST-GOOD@MON".GetKeyedModel<ActorBaseModel>();
			// The parse also stores the model under its key, so the lookup returns that very
			// instance.
			Assert.Same(model, stored);
			Assert.Equal(2.5f, ((AiActorBaseModel)stored).hateScale);

			// An unknown type name fails the parse, gives null and stores nothing under its key.
			Assert.False(LocalDataLoader.TryParseObjectModel(bad, true, out object none));
			Assert.Null(none);
			Assert.Null("TEST-BAD@MON".GetKeyedModel<ActorBaseModel>());
		}
	}
}
