/*
 * Holds a snapshot of device properties keyed by PropertyKey, each stored as a typed PiclValue
 * wrapper around a nullable bool, int or string. Every PropertyKey member carries a
 * PiclValueAttribute that pairs it with one of the four-character identifier constants and the
 * .NET type its value is declared to have. The static constructor reads those attributes once, by
 * reflection, into a shared identifier-to-attribute map. Readers fetch values with TryGetValue,
 * naming the wrapper type they expect, and IsPropertyTrue builds on it so that absent, mistyped or
 * null boolean entries read as false.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Reflection;

namespace GARVARO.Ble
{
    public class BlePiclState
    {
        /// <summary>
        /// FatalError is pinned to 1 and each later member counts up from it, so the value 0
        /// (default(PropertyKey)) names no member.
        /// </summary>
        public enum PropertyKey
        {
            [PiclValueAttribute(FatalErrorIdentifier, PropertyKey.FatalError, typeof(bool))]
            FatalError = 1,

            [PiclValueAttribute(CutErrorIdentifier, PropertyKey.CutError, typeof(bool))]
            CutError,

            [PiclValueAttribute(MediaIsInvalidIdentifier, PropertyKey.MediaIsInvalid, typeof(bool))]
            MediaIsInvalid,

            [PiclValueAttribute(SubstrateRemainingOutIdentifier, PropertyKey.SubstrateRemainingOut, typeof(bool))]
            SubstrateRemainingOut,

            [PiclValueAttribute(LowPowerErrorIdentifier, PropertyKey.LowPowerError, typeof(bool))]
            LowPowerError,

            [PiclValueAttribute(DismissibleErrorIdentifier, PropertyKey.DismissibleError, typeof(bool))]
            DismissibleError,

            [PiclValueAttribute(SubstrateOutErrorIdentifier, PropertyKey.SubstrateOutError, typeof(bool))]
            SubstrateOutError,

            [PiclValueAttribute(PrintJobErrorIdentifier, PropertyKey.PrintJobError, typeof(bool))]
            PrintJobError,

            [PiclValueAttribute(BatteryChargeStatusIdentifier, PropertyKey.BatteryChargeStatus, typeof(string))]
            BatteryChargeStatus,

            [PiclValueAttribute(BatteryACConnectedIdentifier, PropertyKey.BatteryACConnected, typeof(bool))]
            BatteryACConnected,

            [PiclValueAttribute(ShutdownTimeoutInMinsIdentifier, PropertyKey.ShutdownTimeoutInMins, typeof(int))]
            ShutdownTimeoutInMins,

            [PiclValueAttribute(SubstratePrintableWidthIdentifier, PropertyKey.SubstratePrintableWidth, typeof(int))]
            SubstratePrintableWidth,

            [PiclValueAttribute(SubstrateLabelLinerLeftOffsetIdentifier, PropertyKey.SubstrateLabelLinerLeftOffset, typeof(int))]
            SubstrateLabelLinerLeftOffset,

            [PiclValueAttribute(SubstratePrintableHeightIdentifier, PropertyKey.SubstratePrintableHeight, typeof(int))]
            SubstratePrintableHeight,

            [PiclValueAttribute(SubstrateVerticalOffsetIdentifier, PropertyKey.SubstrateVerticalOffset, typeof(int))]
            SubstrateVerticalOffset,

            [PiclValueAttribute(SubstrateIsBlackStripedIdentifier, PropertyKey.SubstrateIsBlackStriped, typeof(int))]
            SubstrateIsBlackStriped,

            [PiclValueAttribute(SubstrateIsDieCutIdentifier, PropertyKey.SubstrateIsDieCut, typeof(bool))]
            SubstrateIsDieCut,

            [PiclValueAttribute(SubstrateIsPermasleeveIdentifier, PropertyKey.SubstrateIsPermasleeve, typeof(bool))]
            SubstrateIsPermasleeve,

            [PiclValueAttribute(SubstrateIsSelfLamIdentifier, PropertyKey.SubstrateIsSelfLam, typeof(bool))]
            SubstrateIsSelfLam,

            [PiclValueAttribute(SubstrateRemainingPercentIdentifier, PropertyKey.SubstrateRemainingPercent, typeof(int))]
            SubstrateRemainingPercent,

            [PiclValueAttribute(JobPrintingCompleteIdentifier, PropertyKey.JobPrintingComplete, typeof(bool))]
            SubstrateUniqueId,

            [PiclValueAttribute(SubstrateUniqueIdIdentifier, PropertyKey.SubstrateUniqueId, typeof(int))]
            JobPrintingComplete,

            [PiclValueAttribute(FirmwareVersionIdentifier, PropertyKey.FirmwareVersion, typeof(string))]
            FirmwareVersion,

            [PiclValueAttribute(PrintJobIdAndStatusIdentifier, PropertyKey.PrintJobIdAndStatus, typeof(string))]
            PrintJobIdAndStatus,

            [PiclValueAttribute(MediaYNumberIdentifier, PropertyKey.MediaYNumber, typeof(int))]
            MediaYNumber,

            [PiclValueAttribute(LeadingEdgeErrorIdentifier, PropertyKey.LeadingEdgeError, typeof(bool))]
            LeadingEdgeError,

            [PiclValueAttribute(SubstrateStallErrorIdentifier, PropertyKey.SubstrateStallError, typeof(bool))]
            SubstrateStallError,

            [PiclValueAttribute(HeadOpenErrorIdentifier, PropertyKey.HeadOpenError, typeof(bool))]
            HeadOpenError,
        }

        /// <summary>
        /// Read back in the static constructor. PropertyKey repeats the member the attribute sits
        /// on, Identifier becomes the map key, and PropertyType records the declared value type,
        /// which the wrapper classes mirror as bool?, int? and string?.
        /// </summary>
        public class PiclValueAttribute : Attribute
        {
            public PiclValueAttribute(string identifier, PropertyKey propertyKey,  Type propertyType)
            {
                Identifier = identifier;
                PropertyKey = propertyKey;
                PropertyType = propertyType;
            }

            public string Identifier { get; private set; }
            public PropertyKey PropertyKey { get; private set; }
            public Type PropertyType { get; private set; }
        }

        /// <summary>
        /// An empty common base, so values of any kind can share one dictionary; callers get the
        /// concrete wrapper back through TryGetValue's type argument.
        /// </summary>
        public class PiclValue
        {
            public PiclValue()
            {
            }
        }

        public class BoolPiclValue : PiclValue
        {
            /// <summary>
            /// A null value stands for a property that is present but carries no value;
            /// IsPropertyTrue treats that the same as false.
            /// </summary>
            public BoolPiclValue(bool? value)
            {
                Value = value;
            }

            public bool? Value { get; }
        }

        public class IntegerPiclValue : PiclValue
        {
            public IntegerPiclValue(int? value)
            {
                Value = value;
            }

            public int? Value { get; }
        }

        public class StringPiclValue : PiclValue
        {
            public StringPiclValue(string? value)
            {
                Value = value;
            }

            public string? Value { get; }
        }

        public const string FatalErrorIdentifier = "0006";
        public const string CutErrorIdentifier = "0005";

        public const string MediaIsInvalidIdentifier = "000A";
        public const string SubstrateRemainingOutIdentifier = "001C";
        public const string LowPowerErrorIdentifier = "0021";
        public const string DismissibleErrorIdentifier = "0027";

        public const string SubstrateOutErrorIdentifier = "0025";
        public const string PrintJobErrorIdentifier = "0009";
        public const string BatteryChargeStatusIdentifier = "0001";

        public const string BatteryACConnectedIdentifier = "0024";
        
        /// <summary>
        /// These two identifiers are not attached to any PropertyKey member, so they get no entry
        /// in the identifier map.
        /// </summary>
        public const string CutButtonIdentifier = "0004";
        public const string FeedButtonIdentifier = "0007";
        public const string ShutdownTimeoutInMinsIdentifier = "0026";

        public const string SubstratePrintableWidthIdentifier = "000C";
        public const string SubstrateLabelLinerLeftOffsetIdentifier = "000D";
        public const string SubstratePrintableHeightIdentifier = "000E";
        public const string SubstrateVerticalOffsetIdentifier = "000F";
        public const string SubstrateIsBlackStripedIdentifier = "0012";
        public const string SubstrateIsDieCutIdentifier = "0013";
        public const string SubstrateIsPermasleeveIdentifier = "0014";
        public const string SubstrateIsSelfLamIdentifier = "0015";
        public const string SubstrateRemainingPercentIdentifier = "0016";
        public const string SubstrateUniqueIdIdentifier = "002A";
        public const string JobPrintingCompleteIdentifier = "001F";

        public const string FirmwareVersionIdentifier = "0020";
        public const string PrintJobIdAndStatusIdentifier = "0029";
        public const string MediaYNumberIdentifier = "004D";

        public const string LeadingEdgeErrorIdentifier = "005A";
        public const string SubstrateStallErrorIdentifier = "0061";
        public const string HeadOpenErrorIdentifier = "0066";

        /// <summary>
        /// Filled before the class is first used, with one entry per distinct identifier. It is
        /// static, so every instance shares it, and only the static constructor writes to it.
        /// </summary>
        private static Dictionary<string, PiclValueAttribute> _identifierToAttributeMap;

        /// <summary>
        /// Per-instance store. A key is absent until a value is placed for it, and each entry holds
        /// whichever wrapper subtype the property was stored as.
        /// </summary>
        private Dictionary<PropertyKey, PiclValue> _piclValues = new Dictionary<PropertyKey, PiclValue>();
        
        public BlePiclState()
        {
        }

        /// <summary>
        /// Copies the entries into a new dictionary, so adding or removing keys in one state leaves
        /// the other alone. The PiclValue objects themselves are the same references in both, and
        /// they expose only get-only Value properties.
        /// </summary>
        public BlePiclState(BlePiclState other)
        {
            _piclValues = new Dictionary<PropertyKey, PiclValue>(other._piclValues);
        }

        static BlePiclState()
        {
            _identifierToAttributeMap = new Dictionary<string, PiclValueAttribute>();
            // Enum.GetValues yields each member once, in ascending numeric order, so the map gets
            // one attribute per member.
            foreach (PropertyKey propertyKey in Enum.GetValues(typeof(PropertyKey)))
            {
                var field = typeof(PropertyKey).GetField(Enum.GetName(typeof(PropertyKey), propertyKey));
                // GetCustomAttribute returns null for a member without the attribute, and the next
                // line would then throw, making the type fail to initialize; each member shown
                // carries one.
                var attribute = (PiclValueAttribute)Attribute.GetCustomAttribute(field, typeof(PiclValueAttribute));
                // The indexer assignment overwrites rather than throws, so if two members shared
                // an identifier, the later member in enum order would win.
                _identifierToAttributeMap[attribute.Identifier] = attribute;
            }
        }

        /// <summary>
        /// Returns true only when the entry exists, is a BoolPiclValue and holds true. For example,
        /// an IntegerPiclValue stored under the key gives false, as does a missing key.
        /// </summary>
        public static bool IsPropertyTrue(BlePiclState blePiclState, PropertyKey propertyKey)
        {
            if (blePiclState.TryGetValue<BoolPiclValue>(propertyKey, out var boolPiclValue))
            {
                // A present but null bool collapses to false here.
                return boolPiclValue.Value.GetValueOrDefault();
            }
            else
                return false;
        }

        public bool IsPropertyTrue(PropertyKey propertyKey)
        {
            return IsPropertyTrue(this, propertyKey);
        }

        /// <summary>
        /// Returns false both when the key is absent and when the stored wrapper is not a T. For
        /// example, asking for BoolPiclValue under a key that holds an IntegerPiclValue yields
        /// false with piclValue left null.
        /// </summary>
        public bool TryGetValue<T>(PropertyKey propertyKey, out T piclValue) where T : PiclValue
        {
            piclValue = default(T);

            if (_piclValues.ContainsKey(propertyKey))
            {
                // The "as" cast gives null on a type mismatch instead of throwing, which the null
                // test below turns into a false result.
                piclValue = _piclValues[propertyKey] as T;
            }
            return piclValue != null;
        }

        /// <summary>
        /// Equivalent to the copy constructor: the result has its own dictionary but shares the
        /// value wrappers.
        /// </summary>
        public BlePiclState Clone()
        {
            return new BlePiclState(this);
        }
    }
}
