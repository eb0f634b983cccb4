/*
 * Data-free Unity PropertyAttribute that marks fields or properties for editor code.
 */
using UnityEngine;

namespace pure.refactor
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class LangAudioAttribute : PropertyAttribute
    {

    }
}
