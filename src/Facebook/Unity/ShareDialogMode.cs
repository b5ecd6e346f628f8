/*
 * Dialog presentation choices; AUTOMATIC comes first, so it is the default value.
 */
namespace Facebook.Unity
{
    public enum ShareDialogMode
    {
        AUTOMATIC,
        NATIVE,
        WEB,
        FEED
    }
}
