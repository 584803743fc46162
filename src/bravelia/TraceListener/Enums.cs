/*
 * Enums for timestamp display forms, each labelled through a UiText resource key, and for log
 * receiver kinds, labelled with fixed descriptions.
 */
using System;

namespace bravelia.TraceListener
{
    /// <summary>
    /// Forms run from full date and time with milliseconds down to short time, taking values 0 to 7
    /// in declaration order.
    /// </summary>
    public enum DateTimeForm
    {
        [AppBase.LocalizableDescription("strDTDateTimeMS", typeof(UiText))]
        DateTimeMS,
        [AppBase.LocalizableDescription("strDTDateTime", typeof(UiText))]
        DateTime,
        [AppBase.LocalizableDescription("strDTDateTimeNoSec", typeof(UiText))]
        DateTimeNoSeconds,
        [AppBase.LocalizableDescription("strDTTimeMS", typeof(UiText))]
        TimeMS,
        [AppBase.LocalizableDescription("strDTTime", typeof(UiText))]
        Time,
        [AppBase.LocalizableDescription("strDTTimeNoSec", typeof(UiText))]
        TimeNoSeconds,
        [AppBase.LocalizableDescription("strDTShortTimeMS", typeof(UiText))]
        ShortTimeMS,
        [AppBase.LocalizableDescription("strDTShortTime", typeof(UiText))]
        ShortTime
    }
    /// <summary>
    /// These descriptions are literal text, not UiText keys.
    /// </summary>
    internal enum ReceiverType
    {
        [System.ComponentModel.Description("log4x TCP (log4cxx, log4net, log4j)")]
        TCP,
        [System.ComponentModel.Description("log4x UDP (log4net, log4j, ...)")]
        UDP,
        [System.ComponentModel.Description("Syslog service")]
        SYSLOG
    }
}
