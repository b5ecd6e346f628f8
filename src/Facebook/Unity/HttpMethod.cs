/*
 * Request verbs GET, POST and DELETE; GET is zero, so it is the default.
 */
using Facebook.Unity;
using UnityEngine;
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }
}
