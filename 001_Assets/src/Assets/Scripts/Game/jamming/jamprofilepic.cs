/*
 * Menu type that adds nothing to its Menu base.
 */
using UnityEngine;

public class JamProfilePic : Menu
{
}
