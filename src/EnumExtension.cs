namespace Zallevia.Robotics
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Includes some extension-functions for e.g. translating the <see cref="Common.OrientationModeType"/>
    /// to a user readable language.
    /// </summary>
    internal static class EnumExtension
    {
        /// <summary>
        /// Invariant keys matching the Common enum member names. They are compared exactly and are
        /// case-sensitive; they are not localized.
        /// </summary>
        private const string AXIS = "Axis";
        private const string GREAT_CIRCLE = "GreatCircle";
        private const string PTP = "PTP";
        private const string LINEAR = "Linear";
        private const string NONE = "None";

        /// <summary>
        /// Determines the real type from the user readable string. Used e.g. for UI-Editor.
        /// </summary>
        /// <param name="value">The user readable string.</param>
        /// <returns>The corresponding <see cref="Common.OrientationModeType"/>.</returns>
        internal static Common.OrientationModeType ToOrientationModeType(this string value)
        {
            // Compared with the localized resource text. The mapping therefore follows the current
            // UI language, and stored invariant names need the string overloads below.
            if (value == Resources.Resources.OrientationModeType_Axis)
            {
                return Common.OrientationModeType.Axis;
            }
            else if (value == Resources.Resources.OrientationModeType_GreatCircle)
            {
                return Common.OrientationModeType.GreatCircle;
            }
            else
            {
                // Unknown or null text falls back to Axis, so a bad value never throws.
                return Common.OrientationModeType.Axis;
            }
        }

        /// <summary>
        /// Translates the value to its human readable string.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>Corresponding human readable <c>string</c>.</returns>
        internal static string ToUserReadableOrientationModeString(this Common.OrientationModeType value)
        {
            if (value == Common.OrientationModeType.Axis)
            {
                return Resources.Resources.OrientationModeType_Axis;
            }
            else if (value == Common.OrientationModeType.GreatCircle)
            {
                return Resources.Resources.OrientationModeType_GreatCircle;
            }
            else
            {
                // Any undefined cast value also reads as Axis, mirroring ToOrientationModeType.
                return Resources.Resources.OrientationModeType_Axis;
            }
        }

        /// <summary>
        /// Translates the value to its human readable string.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>Corresponding human readable <c>string</c>.</returns>
        internal static string ToUserReadableOrientationModeString(this string value)
        {
            // Takes the invariant enum name, such as a stored "GreatCircle", and returns the
            // localized text. Anything else shows as Axis.
            if (value == AXIS)
            {
                return Resources.Resources.OrientationModeType_Axis;
            }
            else if (value == GREAT_CIRCLE)
            {
                return Resources.Resources.OrientationModeType_GreatCircle;
            }
            else
            {
                return Resources.Resources.OrientationModeType_Axis;
            }
        }

        /// <summary>
        /// Translates all elements of the 'e' enumeration to their human readable <c>string</c>.
        /// </summary>
        /// <param name="e">The enumeration of <see cref="Common.OrientationModeType"/>.</param>
        /// <returns>The human readable <c>string</c>s.</returns>
        internal static IEnumerable<string> ToUserReadableOrientationModeString(this IEnumerable<Common.OrientationModeType> e)
        {
            // The iterator is lazy: ToList and any null exception happen at the first MoveNext,
            // not at the call. The copy means later changes to the source do not affect a running
            // enumeration.
            foreach (Common.OrientationModeType mode in e.ToList())
            {
                yield return mode.ToUserReadableOrientationModeString();
            }
        }

        /// <summary>
        /// Usually used for binding UI-Controls with appropiate string taken from resource file. Specially for e.g. UI-ComboBox-Control.
        ///
        /// Translates a human readable string to the movement type.
        /// </summary>
        /// <param name="value">Human readable string.</param>
        /// <returns>Corresponding movement type.</returns>
        internal static Common.RepositionModeType ToMovementType(this string value)
        {
            // Unmatched or null text gives None. Because of this, None is never parsed from its
            // own resource text but only by falling through.
            if (value == Resources.Resources.MovementType_Ptp)
            {
                return Common.RepositionModeType.PTP;
            }
            else if (value == Resources.Resources.MovementType_Linear)
            {
                return Common.RepositionModeType.Linear;
            }
            else
            {
                // Round trip: ToUserReadableString(None) returns MovementType_None, which comes
                // back here as None through this branch.
                return Common.RepositionModeType.None;
            }
        }

        /// <summary>
        /// The inverse function for <see cref="EnumExtension.ToMovementType(string)"/>.
        /// </summary>
        /// <param name="value">The value to translate.</param>
        /// <returns>The user readable string.</returns>
        internal static string ToUserReadableString(this Common.RepositionModeType value)
        {
            if (value == Common.RepositionModeType.PTP)
            {
                return Resources.Resources.MovementType_Ptp;
            }
            else if (value == Common.RepositionModeType.Linear)
            {
                return Resources.Resources.MovementType_Linear;
            }
            else if (value == Common.RepositionModeType.None)
            {
                return Resources.Resources.MovementType_None;
            }
            else
            {
                // should never happen!
                return string.Empty;
            }
        }

        /// <summary>
        /// The inverse function for <see cref="EnumExtension.ToMovementType(string)"/>.
        /// </summary>
        /// <param name="value">The value to translate.</param>
        /// <returns>The user readable string.</returns>
        internal static string ToUserReadableString(this string value)
        {
            // Takes the invariant names "PTP", "Linear" and "None". Other strings, including
            // localized text, give an empty string.
            if (value == PTP)
            {
                return Resources.Resources.MovementType_Ptp;
            }
            else if (value == LINEAR)
            {
                return Resources.Resources.MovementType_Linear;
            }
            else if (value == NONE)
            {
                return Resources.Resources.MovementType_None;
            }
            else
            {
                // should never happen!
                return string.Empty;
            }
        }

        /// <summary>
        /// Apply <see cref="EnumExtension.ToUserReadableString(Common.RepositionModeType)"/> on every element in <paramref name="e"/>
        /// which is not <see cref="Common.RepositionModeType.None"/>.
        ///
        /// In other words: Only none-none <c>RepositionModeType</c>s in <paramref name="e"/> are returned.
        /// </summary>
        /// <param name="e">The enumeration the function is applied to.</param>
        /// <returns>The new enumeration containing the non-none movement types.</returns>
        internal static IEnumerable<string> ToUserReadableString(this IEnumerable<Common.RepositionModeType> e)
        {
            // None is skipped, so a list of all modes yields just the PTP and Linear texts for a
            // selection control. This is lazy, and the source is copied at the first MoveNext.
            foreach (Common.RepositionModeType mode in e.ToList())
            {
                if (mode != Common.RepositionModeType.None)
                {
                    yield return mode.ToUserReadableString();
                }
            }
        }
    }
}
