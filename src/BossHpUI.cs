using System.Collections;
using System.Collections.Generic;
using Evnonex;
using TMPro;
using UnityEngine;

/// <summary>
/// The HP bar of a boss fight: one bar over all the forms of the boss, hidden until Init; the HP
/// each linked boss loses is taken off HpCurrent.
/// </summary>
public class BossHpUI : MonoBehaviourSingleton<BossHpUI>
{
	public const string kPATH = "UI/Battle/BossHpUI";

	public SmoothImageFill hpBar;
	public TMP_Text tHp;

	public float HpMax { get; protected set; }
	public float HpCurrent { get; set; }

	private readonly Dictionary<MonsterUnit, HpUnit> linkedHps = new Dictionary<MonsterUnit, HpUnit>();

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
		foreach (var hp in linkedHps.Values)
		{
			hp.HpCurrentChanged -= Boss_HpCurrentChanged;
		}
		linkedHps.Clear();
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
		boss.Hp.HpCurrentChanged -= Boss_HpCurrentChanged;
		boss.Hp.HpCurrentChanged += Boss_HpCurrentChanged;
		linkedHps[boss] = boss.Hp;
	}

	/// <summary>
	/// Stops following the boss at once, even one already gone with its hp; the returned routine
	/// waits until the bar has caught up with HpCurrent.
	/// </summary>
	public IEnumerator Unlink(MonsterUnit boss)
	{
		if (linkedHps.Remove(boss, out var hp))
		{
			hp.HpCurrentChanged -= Boss_HpCurrentChanged;
		}
		return this.WaitUntil(() => hpBar.CachedImage.fillAmount == hpBar.targetValue);
	}

	void Boss_HpCurrentChanged(HpUnit hp, float oldvalue, float newvalue)
	{
		if (newvalue < oldvalue)
		{
			HpCurrent = Mathf.Max(0f, HpCurrent - (oldvalue - newvalue));
		}
	}

	void Update()
	{
		hpBar.targetValue = HpCurrent / HpMax;
		tHp.text = string.Format("{0}/{1}", Mathf.CeilToInt(HpCurrent), Mathf.CeilToInt(HpMax));
	}
}
