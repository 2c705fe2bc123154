/*
 * Holds a JSON-mapped cast model made of a damage model and a runner class value. Closing it
 * closes both before the base close runs.
 */
namespace Evnonex
{
    public class CastModel : DbModel
    {


        [Newtonsoft.Json.JsonProperty("damage")]
        public DamageModel damage;

        [Newtonsoft.Json.JsonProperty("run")]
        public ClassModelValue<CastRunner> runner;

        protected override void DoClose()
        {
            this.damage?.Close();
            this.damage = null;

            this.runner?.Close();
            this.runner = null;

            base.DoClose();
        }
    }
}
