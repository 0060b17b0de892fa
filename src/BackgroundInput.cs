/*
 * Reuses ButtonScript as it is under its own type and adds no members.
 */
using UnityEngine;

public class BackgroundInput : ButtonScript 
{
}
