/*
 * Menu with no behaviour beyond what Menu itself provides.
 */
using UnityEngine;
using Drasania;

public class Awards : Menu
{
}
