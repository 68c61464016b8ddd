using System;

/// <summary>Marks a menu field whose value is kept in the stash and given back to the menu made again.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class RestoreFromStashAttribute : Attribute
{
}
