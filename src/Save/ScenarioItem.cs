/*
 * Holds one scenario row as plain mutable fields: an index, a scenario string, an integer content,
 * a clear string and a float duration, with no validation.
 */
using System;

namespace CalleVik.Save
{
    public class ScenarioItem
    {
        int index;
        string scenario;
        int content;
        string clear;
        float duration;

        public int Index { get => index; set => index = value; }
        public string Scenario { get => scenario; set => scenario = value; }
        public int Content { get => content; set => content = value; }
        public string Clear { get => clear; set => clear = value; }
        public float Duration { get => duration; set => duration = value; }
    }
}
