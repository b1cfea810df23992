/*
 * Id-based record whose Error text the scene shows in message boxes.
 */
using UnityEngine;

public class ErrorInfo : IdBased
{
    public string Error;
    public bool CanReLogin;
}
