// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity social API): the signed-in platform user
// as EasyMobile's GameServices reports it. Sign-in is a service that is not rebuilt here.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
    }
}
