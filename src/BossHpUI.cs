using System.Collections;
using System.Collections.Generic;
using Evnonex;
using TMPro;
using UnityEngine;

/// <summary>
/// The HP bar of a boss fight: one bar over all the forms of the boss, hidden until Init; each
/// linked boss's damage is taken off HpCurrent.
/// </summary>
public class BossHpUI : MonoBehaviourSingleton<BossHpUI>
{
	public const string kPATH = "UI/Battle/BossHpUI";

	public SmoothImageFill hpBar;
	public TMP_Text tHp;

	public float HpMax { get; protected set; }
	public float HpCurrent { get; set; }

	private readonly List<HpUnit> linkedHps = new List<HpUnit>();

	public static BossHpUI DestroyAndCreate()
	{
		Destroy();
		return kPATH.NewResourceGameObjectAsset<BossHpUI>();
	}

	protected override void Awake()
	{
		base.Awake();
		gameObject.SetActive(false);
	}

	protected override void DoClose()
	{
		foreach (var hp in linkedHps)
		{
			hp.Damaged -= Boss_Damaged;
		}
		linkedHps.Clear();
		hpBar = null;
		tHp = null;
		base.DoClose();
	}

	/// <summary>
	/// The bar spans both HP values (the big and the small form, or two bosses together) and
	/// starts empty, to be charged.
	/// </summary>
	public void Init(float hp, float hp2)
	{
		HpMax = hp + hp2;
		HpCurrent = 0f;
		gameObject.SetActive(true);
		hpBar.SetImmediately(0f);
	}

	public void Link(MonsterUnit boss)
	{
		boss.Hp.Damaged -= Boss_Damaged;
		boss.Hp.Damaged += Boss_Damaged;
		linkedHps.Add(boss.Hp);
	}

	/// <summary>
	/// Stops following the boss at once; the returned routine waits until the bar has caught up
	/// with HpCurrent.
	/// </summary>
	public IEnumerator Unlink(MonsterUnit boss)
	{
		boss.Hp.Damaged -= Boss_Damaged;
		linkedHps.Remove(boss.Hp);
		return this.WaitUntil(() => hpBar.CachedImage.fillAmount == hpBar.targetValue);
	}

	void Boss_Damaged(HpUnit hp, float amount)
	{
		HpCurrent = Mathf.Max(0f, HpCurrent - amount);
	}

	void Update()
	{
		hpBar.targetValue = HpCurrent / HpMax;
		tHp.text = string.Format("{0}/{1}", Mathf.CeilToInt(HpCurrent), Mathf.CeilToInt(HpMax));
	}
}
