/*
 * Callback shape that takes no parameters and returns nothing.
 */
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}
