/*
 * Declares the shared data shapes of the battle layer: enums, flag sets, small structs, table rows
 * read from JSON, delegates, and the interfaces that actors, views, motions and touch input
 * implement. Enums marked with StringEnumConverter read and write member names in JSON rather than
 * numbers. Renaming a member therefore breaks existing JSON data, while reordering members does
 * not. The table row structs bind fields to JSON keys through JsonProperty, and any key absent
 * from the data leaves its field at the type's default value. Several flag enums combine single
 * bits into named masks that callers test with bitwise AND.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Evnonex
{
    /// <summary>
    /// Without explicit values these states number 0 to 3 in declaration order, and NONE is the
    /// default of an unset field.
    /// </summary>
    public enum ActionMotionStates
    {
        NONE,
        READY,
        ACTION,
        ENDMOTION
    }

    /// <summary>
    /// IAttackActPointProvider.GetActionDirectionAndPoint fills this through a ref parameter. As a
    /// struct it is copied on assignment, so the caller must pass the variable it reads afterwards.
    /// </summary>
    public struct ActionPointInfo
    {
        public Vector2 direction;
        public Vector2 beginPoint;
        public Vector2 targetPoint;
    }

    /// <summary>
    /// AI action choices grouped by prefix into attack and move kinds. NULL is 0, the value an
    /// unset field holds.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum AiActionTypes
    {
        NULL,
        ATK_IDLE,
        ATK_AP,
        ATK_KEEP,
        ATK_WFUA,
        MOVE_IDLE,
        MOVE_BACK,
        MOVE_FLEE,
        MOVE_RANGE_FLEE,
        MOVE_RANDOM_DIR,
        MOVE_RANDOM,
        MOVE_RANGE_RANDOM,
        MOVE_TRACE
    }

    public struct AimingStat
    {
        public float error;
    }

    /// <summary>
    /// Bits may be combined, so test with (flags &amp; FORWARD) != 0 rather than equality. For
    /// example, FORWARD | WEAPON2 is 1 + 4 = 5, and NONE is 0, the empty set.
    /// </summary>
    [Flags]
    public enum ArtsAniHitFlags
    {
        NONE = 0,
        FORWARD = 1 << 0,
        BACKWARD = 1 << 1,
        WEAPON2 = 1 << 2,
    }

    /// <summary>
    /// Entity kinds as single bits starting at bit 1, with bits 0 and 2 unassigned. ALL is 2 + 8 +
    /// 16 + 32 + 64 + 128 = 250. No member is 0, so a default field holds a value without a name.
    /// </summary>
    [Flags, JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum BattleEntityFlags
    {
        CHARACTER = 1 << 1,
        RANGE_HIT = 1 << 3,
        MELEE_HIT = 1 << 4,
        OBSTACLE = 1 << 5,
        TERRAIN = 1 << 6,
        ITEM = 1 << 7,
        ALL = CHARACTER | RANGE_HIT | MELEE_HIT | OBSTACLE | TERRAIN | ITEM
    }

    [Flags, JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum BattleSideFlags
    {
        /// <summary>
        /// NULL here is bit 0 with value 1, not zero, so it acts as a real flag that a mask can
        /// include. A default-initialized field, which is 0, is not NULL.
        /// </summary>
        NULL = 1 << 0,

        HERO_SIDE = 1 << 1,
        MONSTER_SIDE = 1 << 3,
        NEUTRAL_SIDE = 1 << 5,
        ENVIRONMENT = 1 << 7,

        /// <summary>
        /// Every side in ALL except HERO_SIDE: 8 | 32 = 40.
        /// </summary>
        HERO_EXCLUDE = MONSTER_SIDE | NEUTRAL_SIDE,
        /// <summary>
        /// ALL is 2 + 8 + 32 = 42. Neither NULL nor ENVIRONMENT is included, so a test against ALL
        /// or HERO_EXCLUDE never matches an environment-only value.
        /// </summary>
        ALL = HERO_SIDE | MONSTER_SIDE | NEUTRAL_SIDE
    }

    /// <summary>
    /// Turns a damage description and the hit unit into a float amount, so different formulas can
    /// be supplied where this delegate is taken.
    /// </summary>
    public delegate float BuildDamageDelegate(Damage damage, HpUnit target);

    /// <summary>
    /// 맹독, 마비, 출혈, 화상
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ConditionTypes
    {
        NULL,

        /// <summary>맹독</summary>
        POISON,

        /// <summary>마비</summary>
        PARALYSIS,

        /// <summary>화상</summary>
        BURN,

        /// <summary>출혈</summary>
        BLEED
    }

    /// <summary>
    /// Pairs a condition kind with an amount. A default instance has type NULL and amount 0.
    /// </summary>
    public struct ConditionDamageData
    {
        public ConditionTypes type;
        public float amount;
    }

    /// <summary>
    /// Damage kinds as bits, so one value can carry several, e.g. PHYSICAL | FIRE = 1 + 64 = 65.
    /// PHYSIC_CATEGORY is 1 | 2 | 4 = 7 and ETHER_CATEGORY is 32 | 64 = 96. PURE, which is 256, is
    /// in neither, so (x &amp; PHYSIC_CATEGORY) != 0 is false for pure damage.
    /// </summary>
    [Flags, JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DamageTypes
    {
        /// <summary>
        /// NULL is 0, the empty set. (x &amp; NULL) is always 0, so test emptiness with x == NULL
        /// instead.
        /// </summary>
        NULL,

        /// <summary>물리 속성</summary>
        PHYSICAL = 1 << 0,

        /// <summary>중타</summary>
        BLUNT = 1 << 1,

        /// <summary>돌파</summary>
        THRUST = 1 << 2,

        /// <summary>신비 속성</summary>
        ARCANE = 1 << 5,

        /// <summary>화염 속성</summary>
        FIRE = 1 << 6,

        /// <summary>순수 속성</summary>
        PURE = 1 << 8,

        /// <summary>물리 속성 카테고리</summary>
        PHYSIC_CATEGORY = PHYSICAL | BLUNT | THRUST,

        /// <summary>마법 속성 카테고리</summary>
        ETHER_CATEGORY = ARCANE | FIRE,
    }

    /// <summary>
    /// Unity serializes the grade enum as its integer, so reordering GeneralGrades changes which
    /// grade saved assets hold.
    /// </summary>
    [Serializable]
    public struct DazyRecoverData
    {
        [SerializeField]
        public GeneralGrades grade;

        /// <summary>
        /// The Odin SuffixLabel shows sec beside the field in the inspector, marking the value as
        /// seconds.
        /// </summary>
        [SerializeField, Sirenix.OdinInspector.SuffixLabel("sec", true)]
        public float recoverTime;
    }

    /// <summary>
    /// One defense table row: a string key, flat reduction values and resist grades per damage
    /// type, and resist grades per condition.
    /// </summary>
    [Serializable]
    public struct DefenseTableData
    {
        [JsonProperty("key")]
        public string key;

        [JsonProperty("category")]
        public ActorCategoryTypes category;

        /// <summary>
        /// The JSON key toughness fills toughnessMax. Key and field name differ, so search by key
        /// when tracing data.
        /// </summary>
        [JsonProperty("toughness")]
        public float toughnessMax;

        [JsonProperty("dazy-recover")]
        public GeneralGrades dazyRecoverGrade;

        /// <summary>
        /// The reduction floats and the r- resist grades cover the same five damage types, matching
        /// every DamageTypes bit except PURE.
        /// </summary>
        [JsonProperty("physical")]
        public float reductionPhysical;

        [JsonProperty("blunt")]
        public float reductionBlunt;

        [JsonProperty("thrust")]
        public float reductionThrust;

        [JsonProperty("fire")]
        public float reductionFire;

        [JsonProperty("arcane")]
        public float reductionArcane;

        [JsonProperty("r-physical")]
        public ResistGrades resistPhysical;

        [JsonProperty("r-blunt")]
        public ResistGrades resistBlunt;

        [JsonProperty("r-thrust")]
        public ResistGrades resistThrust;

        [JsonProperty("r-fire")]
        public ResistGrades resistFire;

        /// <summary>
        /// Bound to the key spelled r-arcant. The data must use that exact spelling, or
        /// resistArcane stays at its default.
        /// </summary>
        [JsonProperty("r-arcant")]
        public ResistGrades resistArcane;

        /// <summary>
        /// The c- fields hold one resist grade for each ConditionTypes member other than NULL.
        /// </summary>
        [JsonProperty("c-poison")]
        public ResistGrades conditionPoison;

        [JsonProperty("c-paralysis")]
        public ResistGrades conditionParalysis;

        [JsonProperty("c-burn")]
        public ResistGrades conditionBurn;

        [JsonProperty("c-bleed")]
        public ResistGrades conditionBleed;
    }

    /// <summary>
    /// Takes a single value typed as object, so implementations must cast it to the type they
    /// handle.
    /// </summary>
    public delegate void DestroyerFunction(object t);

    /// <summary>
    /// Takes the number wanted and a caller-owned list to put results in, rather than returning a
    /// new list.
    /// </summary>
    public delegate void CreatorFunction(int count, List<object> result);

    [Serializable]
    public struct DropDefine
    {
        public int amount;
    }

    /// <summary>
    /// Effect placement modes, read from JSON by member name.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum FxPosTypes
    {
        TARGET, // trans에 위치
        GROUND, // 지표면에 위치 (trans의 y position으로)
        ACTOR_CENTER,
    }

    public interface IActWeapon
    {
        Transform nodeHead { get; }
        Transform nodeTail { get; }
    }

    /// <summary>
    /// <para>기본 레벨링 데이터</para>
    /// </summary>
    [Serializable]
    public struct HeroLevelingData
    {
        /// <summary>
        /// Each row pairs a GRADE and LEVEL with float stat values read directly from the JSON
        /// columns.
        /// </summary>
        [JsonProperty("GRADE")] public GeneralGrades grade;
        [JsonProperty("LEVEL")] public int level;
        [JsonProperty("HP")] public float hp;
        [JsonProperty("STAMINA")] public float stamina;
        [JsonProperty("ATTACK")] public float attack;
        [JsonProperty("AIM-ERR")] public float aimError;
        [JsonProperty("RANGE")] public float rangeAttack;
        [JsonProperty("SP")] public float spScale;
    }

    /// <summary>
    /// 캐릭터 기본 테이블 데이터
    /// </summary>
    [Serializable] public struct HeroTableData
    {
        /// <summary>
        /// Arrays and strings in this row are null when their key is absent from JSON. Readers of
        /// equipSlotUnlockLevels or initialWeaponKeys must handle null.
        /// </summary>
        [JsonProperty("key")] public string key;
        /// <summary>
        /// Weapon1
        /// </summary>
        [JsonProperty("weapon1")] public WeaponTypes weapon1;
        /// <summary>
        /// Weapon2
        /// </summary>
        [JsonProperty("weapon2")] public WeaponTypes weapon2;
        /// <summary>
        /// 초기 무기
        /// </summary>
        [JsonProperty("weapon3")] public WeaponTypes weapon3;
        /// <summary>
        /// 무기1,2가 언락되는 레벨
        /// </summary>
        [JsonProperty("equip-slot-unlock")] public int[] equipSlotUnlockLevels;
        /// <summary>
        /// 캐릭터 소환 비용
        /// </summary>
        [JsonProperty("summon-cost")] public long summonCost;
        /// <summary>
        /// 에셋 번들 이름
        /// </summary>
        [JsonProperty("asset-bundle")] public string bundleName;
        /// <summary>
        /// 캐릭터 몸통 에셋 경로
        /// </summary>
        [JsonProperty("path-body")] public string assetBodyName;
        /// <summary>
        /// 캐릭터 왼손 에셋 경로
        /// </summary>
        [JsonProperty("path-hand-left")] public string assetHandLeftName;
        /// <summary>
        /// 캐릭터 오른손 에셋 경로
        /// </summary>
        [JsonProperty("path-hand-right")] public string assetHandRightName;
        /// <summary>
        /// Read from the hide key. It is false when the key is absent.
        /// </summary>
        [JsonProperty("hide")] public bool hidden;
        /// <summary>
        /// 캐릭터 회전 속도
        /// </summary>
        [JsonProperty("rotate")] public float rotateSpeed;
        /// <summary>
        /// 초기 아이템
        /// </summary>
        [JsonProperty("initial-weapon")] public string[] initialWeaponKeys;
        /// <summary>
        /// 특수 스킬 key
        /// </summary>
        [JsonProperty("special-skill")] public string specialSkillKey;
        /// <summary>
        /// 캐릭터 군
        /// </summary>
        [JsonProperty("class")] public string className;

        /// <summary>
        /// 차지 증분
        /// </summary>
        [JsonProperty("charge")] public float chargePower;

        /// <summary>
        /// 캐릭터 HP 증분치
        /// </summary>
        [JsonProperty("grade-hp")] public GeneralGrades gradeHp;
        /// <summary>
        /// 캐릭터 Stamina 증분치
        /// </summary>
        [JsonProperty("grade-st")] public GeneralGrades gradeStamina;
        /// <summary>
        /// 캐릭터 Attack 증분치
        /// </summary>
        [JsonProperty("grade-atk")] public GeneralGrades gradeAttack;
        /// <summary>
        /// 캐릭터 Aim 증분치
        /// </summary>
        [JsonProperty("grade-aim")] public GeneralGrades gradeAim;
        /// <summary>
        /// 캐릭터 스킬 포인트 증분치
        /// </summary>
        [JsonProperty("grade-sp")] public GeneralGrades gradeSp;
    }

    /// <summary>
    /// Timing bits 0 to 5 that may be combined, e.g. FRONT | PRIMARY = 1 + 4 = 5. There is no zero
    /// member.
    /// </summary>
    [Flags]
    public enum HitTimingFlags
    {
        /// <summary>
        /// 정면 타격
        /// </summary>
        FRONT = 1 << 0,
        /// <summary>
        /// 뒷면 타격
        /// </summary>
        REAR = 1 << 1,
        /// <summary>
        /// 선봉 타격
        /// </summary>
        PRIMARY = 1 << 2,
        /// <summary>
        /// 보조 타격
        /// </summary>
        SECONDARY = 1 << 3,

        /// <summary>
        /// 시선 방향 타격
        /// </summary>
        LOOK_DIR = 1 << 4,
        /// <summary>
        /// 몬스터 검출 타격
        /// </summary>
        OBJECT_VIEW = 1 << 5
    }

    /// <summary>
    /// ON and OFF are separate bits, so a mask can hold both, which is 3, or neither, which is 0.
    /// Callers must test each bit.
    /// </summary>
    [Flags]
    public enum HitToggleTimingFlags
    {
        ON = 1 << 0,
        OFF = 1 << 1
    }

    /// <summary>
    /// LIVING is 0, so a default-initialized state is LIVING.
    /// </summary>
    public enum HpUnitStates
    {
        LIVING,
        DEAD
    }

    /// <summary>
    /// Receives the three Unity 2D trigger callbacks together with the ColliderProxy&lt;T&gt; that
    /// reported them, so one listener can tell several colliders apart.
    /// </summary>
    public interface I2DCollisionListener<T>
    {
        void OnTriggerEnter2D(Collider2D c, ColliderProxy<T> proxy);
        void OnTriggerStay2D(Collider2D c, ColliderProxy<T> proxy);
        void OnTriggerExit2D(Collider2D c, ColliderProxy<T> proxy);
    }

    /// <summary>
    /// Same shape as the 2D listener, using Collider instead of Collider2D.
    /// </summary>
    public interface I3DCollisionListener<T>
    {
        void OnTriggerEnter(Collider c, ColliderProxy<T> proxy);
        void OnTriggerStay(Collider c, ColliderProxy<T> proxy);
        void OnTriggerExit(Collider c, ColliderProxy<T> proxy);
    }

    /// <summary>
    /// Begins on Start and raises Complete with itself as the argument, so one handler can serve
    /// many acts. It is also closable through IClosable.
    /// </summary>
    public interface IAct : IClosable
    {
        event Action<IAct> Complete;
        void Start();
    }

    /// <summary>
    /// These callbacks take no arguments, so implementers must keep any needed state themselves.
    /// </summary>
    public interface IActionTrigger {
        void OnEnterActionTrigger();
        void OnExitActionTrigger();
        void OnPerformActionTrigger();
    }

    /// <summary>
    /// Plays a PlayableAsset at a given speed, with play_continualy passed through, and reports the
    /// end through DidDone carrying that asset. Link and Unlink attach a MotionActionController.
    /// The IsGraph properties report the playable graph's validity, completion and playback.
    /// </summary>
    public interface IActionMotionOwner
    {
        CoBool EnablePlaying { get; }
        void Play(UnityEngine.Playables.PlayableAsset asset, float speed, bool play_continualy);
        void Stop();
        event Action<UnityEngine.Playables.PlayableAsset> DidDone;
        void Link(MotionActionController actcon);
        void Unlink(MotionActionController actcon);
        bool IsGraphValid { get; }
        bool IsGraphDone { get; }
        bool IsGraphPlaying { get; }
        void OnTimelineProcessFrame();
        /// <summary>
        /// Idle 모션 상태인지?
        /// </summary>
        bool IsIdleMotionState { get; }
        void OnMotionActionStart();
        void OnMotionActionFinished();
    }

    /// <summary>
    /// PlayAndWaitFinish returns an IEnumerator, so a Unity coroutine can yield it to wait. Its
    /// speed defaults to 1.
    /// </summary>
    public interface IActorBodyMotionOwner
    {
        CoBool EnablePlaying { get; }
        void SetMovingSpeed(float speed);
        void Play(ActorMotionTypes type);
        IEnumerator PlayAndWaitFinish(ActorMotionTypes type, float speed = 1f);
    }

    public interface IActorEyeDrawer
    {
        ActorEyeDirectionTypes EyeDirection { get; set; }
    }

    /// <summary>
    /// S is 0 through D is 4, so numeric order follows declaration order. JSON stores the letters.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum GeneralGrades
    {
        S, A, B, C, D
    }

    /// <summary>
    /// NULL is 0, the default of an unset healing type.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum HealingTypes
    {
        NULL,
        /// <summary>
        /// 휴식 회복
        /// </summary>
        REST_REGEN,
        /// <summary>
        /// 즉시 회복
        /// </summary>
        INSTANT
    }

    /// <summary>
    /// Each callback receives the TouchFinger for a tap, or for the began, moved and ended phases
    /// of a touch on the stage background.
    /// </summary>
    public interface IBackgroundEventListener
    {
        void HandleStageBackgroundTap(TouchFinger f);
        void HandleStageBackgroundTouchBegan(TouchFinger f);
        void HandleStageBackgroundTouchMoved(TouchFinger f);
        void HandleStageBackgroundTouchEnded(TouchFinger f);
    }

    /// <summary>
    /// View side of a battle actor, combining renderer access, facing, body and outline colors,
    /// clone effects, visibility and a danger-HP marker. It also takes part in IClosable and
    /// IClearInit.
    /// </summary>
    public interface IBattleActorView : IClosable, IClearInit
    {
        IActorRenderer ActorRenderer { get; }
        Transform transform { get; }
        FaceDirection FaceDirection { get; set; }
        CoValueColor BodyColor { get; }
        Color OutlineColor { get; set; }
        void ShowOutline(Gradient colors, float duration);
        void FlashingOutline(float duration);
        void SpawnTintClone(Gradient tint, float fadeout_time);
        void SpawnMultiplyClone(Gradient multiply, float fadeout_time);
        void Show();
        void Hide();
        void SetDangerHp(bool active);
        /// <summary>
        /// 액터 렌더러의 Y 값을 기준으로 왼쪽.오른쪽을 향한다.
        /// </summary>
        void LookLock();
    }

    /// <summary>
    /// 몸체 외양을 설정 가능한 Renderer
    /// </summary>
    public interface IBodyColorView
    {
        Color BodyColor { get; set; }
    }

    /// <summary>
    /// These ICameraTouch interfaces extend IEventSystemHandler, which Unity's ExecuteEvents
    /// requires of a handler type, so each can be dispatched to GameObjects through the event
    /// system.
    /// </summary>
    public interface ICameraTouchTapped : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchTapped(TouchFinger f);
    }

    public interface ICameraTouchBegan : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchBegan(TouchFinger f);
    }

    public interface ICameraTouchDragBegan : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchDragBegan(TouchFinger f);
    }

    public interface ICameraTouchDragMoved : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchDragMoved(TouchFinger f, ICameraTouchDragItem item);
    }

    /// <summary>
    /// Describes a dragged item by the touch id it follows, the creator that made it and the
    /// GameObject it came from.
    /// </summary>
    public interface ICameraTouchDragItem
    {
        int TouchId { get; }
        ICameraTouchDragItemCreator Creator { get; }
        GameObject From { get; }
    }

    /// <summary>
    /// Builds a drag item from a finger, then receives each update for that item and the GameObject
    /// it was dropped on. It is the same creator an item exposes through Creator.
    /// </summary>
    public interface ICameraTouchDragItemCreator : UnityEngine.EventSystems.IEventSystemHandler
    {
        ICameraTouchDragItem CreateDragItem(TouchFinger f);
        void OnDragItemUpdate(TouchFinger f, ICameraTouchDragItem item);
        void OnDragItemDropped(ICameraTouchDragItem item, GameObject target);
    }

    public interface ICameraTouchDragItemDropped : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchItemDropped(TouchFinger f, ICameraTouchDragItem item);
    }

    public interface ICameraTouchDragEnded : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchDragEnded(TouchFinger f);
    }

    public interface ICameraTouchEnter : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchEnter(TouchFinger f, ICameraTouchDragItem item);
    }

    public interface ICameraTouchEnded : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchEnded(TouchFinger f);
    }

    public interface ICameraTouchExit : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchExit(TouchFinger f);
    }

    public interface ICameraTouchOver : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnCameraTouchOver(TouchFinger f);
    }

    /// <summary>
    /// Receives raw touch phases, with is_tap flagging on end whether the touch counted as a tap,
    /// and exposes an int layer mask.
    /// </summary>
    public interface ICameraTouchRaycastDispatcher
    {
        int LayerMask { get; }
        void HandleTouchBegan(TouchFinger f);
        void HandleTouchMoved(TouchFinger f);
        void HandleTouchEnded(TouchFinger f, bool is_tap);
    }

    /// <summary>
    /// Extends IBodyColorView with texture, renderer, outline and flash settings.
    /// </summary>
    public interface IActorRenderer : IBodyColorView
    {
        Texture Texture { get; set; }
        Renderer Renderer { get; }
        Mesh BakeMesh();
        Color OutlineColor { get; set; }
        bool ShowOutline { get; set; }
        float FlashAmount { get; set; }
        Color FlashColor { get; set; }
    }

    /// <summary>
    /// Read-only stats and sub-models of an actor. AiMap maps each BattleActor.AiStates to a
    /// TypeString.
    /// </summary>
    public interface IActorLiveModel
    {
        float HpMax { get; }
        float HpRegen { get; }
        float StaminaMax { get; }
        float StaminaRegen { get; }
        float AttackPower { get; }
        float RotateSpeed { get; }
        float MovingSpeed { get; }
        float BrakeScale { get; }
        int DropSouls { get; }
        DbModel BaseDbModel { get; }
        DefenseModel Defense { get; }
        ToughnessModel Toughness { get; }
        Dictionary<BattleActor.AiStates, TypeString> AiMap { get; }
        BattleActorActionListModel Actions { get; }
    }

    /// <summary>
    /// Converts an angle to Degree, Radian or a Vector2, the last relative to the basis vector
    /// passed in.
    /// </summary>
    public interface IAngle
    {
        Degree ToDegree();
        Radian ToRandian();
        Vector2 ToVector2(Vector2 basis);
    }

    /// <summary>
    /// Aim 대상 방향 연산 인터페이스
    /// </summary>
    public interface IAttackActPointProvider
    {
        /// <param name="flag">
        /// <para>FLAG == 0 : Trace 대상</para>
        /// <para>FLAG == 1 : AP 대상</para>
        /// <para>FLAG == 2 : 정면 방향</para>
        /// <para>FLAG == 3 : Keep 시선 대상</para>
        /// <para>FLAG == 4 : WFUA 대상</para>
        /// <para>FLAG == 5 : AimPoint Force</para>
        /// </param>
        void GetActionDirectionAndPoint(int flag, ref ActionPointInfo result);
    }

    public interface IAlert
    {
        void Alert(bool active);
    }


    /// <summary>
    /// NONE is last rather than first, so a default field holds MULTIPLY, which is 0.
    /// </summary>
    public enum ColorModerMethods
    {
        MULTIPLY,
        TINT,
        NONE
    }

    /// <summary>
    /// NONE is 0, so an unset combo input reads as no input.
    /// </summary>
    public enum ComboInputTypes
    {
        /// <summary>무입력</summary>
        NONE,
        /// <summary>짧게 누름</summary>
        SHORT,
        /// <summary>길게 누름</summary>
        LONG,
        /// <summary>차지</summary>
        CHARGE
    }

    public enum DamageVelocityTypes
    {
        DIRECTIONAL,
        OPPOSITION
    }

    /// <summary>
    /// FACING_LEFT is 0, so an unset facing is left.
    /// </summary>
    public enum FaceDirection
    {
        FACING_LEFT,
        FACING_RIGHT
    }

    public enum FollowModes
    {
        SERIAL_FOLLOW,
        FORMATION
    }

    /// <summary>
    /// Stat sources that may be combined, e.g. AIM | STAT = 1 + 8 = 9. NONE is 0.
    /// </summary>
    [Flags]
    public enum ActorStatReferences
    {
        NONE = 0,
        AIM = 1 << 0,
        ARTS = 1 << 1,
        BASIS = 1 << 2,
        STAT = 1 << 3
    }

    /// <summary>
    /// One recorded finger sample: its time stamp, screen position and screen delta.
    /// </summary>
    public struct FingerRecordData
    {
        public float timeStamp;
        public Vector2 screenPosition;
        public Vector2 screenDelta;
    }

    /// <summary>
    /// Direction bits are 0 to 2, bit 3 is unused, level bits are 4 to 6, and bit 7 is a custom
    /// duration. For example, REAR | LEVEL2 = 2 + 32 = 34.
    /// </summary>
    [Flags]
    public enum AlertTimingFlags
    {
        FRONT  = 1 << 0,
        REAR   = 1 << 1,
        SIDE   = 1 << 2,
        LEVEL1 = 1 << 4,
        LEVEL2 = 1 << 5,
        LEVEL3 = 1 << 6,
        CUSTOM_DURATION = 1 << 7
    }

    /// <summary>
    /// Body motions passed to IActorBodyMotionOwner.Play and PlayAndWaitFinish.
    /// </summary>
    public enum ActorMotionTypes
    {
        MOVE,
        KO,
        DAZY,
        ROLL,
        EVASION
    }

    public enum ActorEyeDirectionTypes
    {
        UP, DOWN, FRONT
    }
}
