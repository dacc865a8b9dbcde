/*
 * Reports new profile content only when ProfileManager is valid and AttributeAny exceeds zero.
 */
using Fabric;

public sealed class NotifyIcon_Profile
{
  public NotifyIcon_Profile()
  {
  }

  public static bool GetHasNewContent()
  {
    return MonoSingletonAuto<ProfileManager>.ValidInstance() && MonoSingletonAuto<ProfileManager>.Instance.AttributeAny() > 0;
  }
}
