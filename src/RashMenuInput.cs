using UnityEngine;

/// <summary>
/// Menu Select and Back. Select is A, Return or KeypadEnter (or the pad's menu select or start);
/// Back is D or Escape (or the pad's menu back).
/// </summary>
public static class RashMenuInput
{
    public static bool Select(RashControllerInput input) => input.SelectPressed;
    public static bool Back(RashControllerInput input) => input.BackPressed;
    public static bool SelectKey(KeyCode key) => key == KeyCode.A || key == KeyCode.Return || key == KeyCode.KeypadEnter;
    public static bool BackKey(KeyCode key) => key == KeyCode.D || key == KeyCode.Escape;
}
