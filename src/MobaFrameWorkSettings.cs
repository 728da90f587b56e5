/*
 * Holds the compile-time keychain group, keychain service names and framework key that the
 * framework setup receives.
 */
using UnityEngine;

public class MobaFrameWorkSettings : MonoBehaviour {

    public const string KeychainGroup = "TEAMID0000.keychain.group";
    public const string ReleaseKeychainServiceName = "com.example.keychain.service";
    public const string DevelopKeychainServiceName = "com.example.keychain.service";

    public const string FrameworkKey = "YOUR_FRAMEWORK_KEY";
}
