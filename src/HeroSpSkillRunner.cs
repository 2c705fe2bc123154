namespace Evnonex
{
	/// <summary>
	/// Runs a hero's special skill once: Init binds the hero and the skill, Execute fires the
	/// skill's cast in the direction the hero looks.
	/// </summary>
	public class HeroSpSkillRunner : ClosableBase
	{
		public WeaponActor Hero { get; protected set; }
		public HeroSpSkillModel Model { get; protected set; }

		public void Init(WeaponActor hero, HeroSpSkillModel model)
		{
			Hero = hero;
			Model = model;
		}

		public virtual void Execute()
		{
			var cast = Model.castProxy.Value;
			var runner = cast.runner.New();
			runner.Init(Hero, cast);
			runner.Execute(Hero.LookDirection);
		}

		protected override void DoClose()
		{
			Hero = null;
			Model = null;
		}
	}
}
