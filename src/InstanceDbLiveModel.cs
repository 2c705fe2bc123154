namespace Evnonex
{
	/// <summary>
	/// Runtime pair of a saved instance and its base model. Load reads the instance, and OnLoaded
	/// resolves its base model.
	/// </summary>
	public class InstanceDbLiveModel<TInst, TBase> : IClosable
		where TInst : InstanceDbModel
		where TBase : class, IDbModel
	{
		public TBase baseModel;
		public TInst instanceModel;

		public void Load(string instance_key)
		{
			Load(instance_key.LoadInstanceDB<TInst>());
		}

		public void Load(TInst instance)
		{
			instanceModel = instance;
			OnLoaded();
		}

		protected virtual void OnLoaded()
		{
			baseModel = instanceModel.GetBaseModel<TBase>();
		}

		/// <summary>
		/// Only drops the references: both models are shared with the VkDB cache and LocalDB.
		/// </summary>
		public virtual void Close()
		{
			baseModel = null;
			instanceModel = null;
		}
	}
}
