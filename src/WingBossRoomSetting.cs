/*
 * Wing boss room setting that declares nothing beyond BossRoomSetting.
 */
namespace Evnonex
{
    public class WingBossRoomSetting : BossRoomSetting
    {

    }
}
