/*
 * Embedded COM interop declarations for a device control library: an interface exposing the
 * SwitchClicks setting and an enum of device identifiers. The attributes let the runtime treat
 * these local copies as equivalent to the types in the library's interop assembly, so calls and
 * values reach the COM component unchanged.
 */
namespace OBTAFEN.SpMikeCtrl {

    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM methods are matched by vtable position, so members here must not be reordered, added or
    /// removed.
    /// </summary>
    [ComImport]
    [Guid("4EF5A22A-BEEB-406C-ACD2-3E10D7D63B55")]
    [TypeIdentifier]
    public interface ISpmDeviceConfiguration {
        /// <summary>
        /// This placeholder fills the two slots before SwitchClicks so the property's accessors
        /// keep their positions; it is not meant to be called.
        /// </summary>
        [SpecialName]
        void _VtblGap1_2();

        /// <summary>
        /// Late-bound callers reach this property through dispatch identifier 2.
        /// </summary>
        [DispId(2)]
        bool SwitchClicks { get; [param: In] set; }
    }

    /// <summary>
    /// The scope and identifier pair ties this enum to the interop assembly's type, so its name and
    /// values must stay as they are.
    /// </summary>
    [Guid("1CFE692C-06CA-4060-856B-12C511D1918E")]
    [TypeIdentifier("90d8c17a-63dc-489c-9742-0eaa2f48d236", "OBTAFEN.SpMikeCtrl.spmDeviceID")]
    public enum spmDeviceID {
        /// <summary>
        /// Members named spmAll... carry small values (0 to 10, 71, 72), while single-model members
        /// carry large ones; each number is passed to the component as is.
        /// </summary>
        spmAllDevices = 0,
        spmAllDpmDevices = 1,
        spmAllSpeechMike2Devices = 2,
        spmAllFootControlDevices = 3,
        spmAllSpeechMikeAirDevices = 4,
        spmAllSpeechMike3Devices = 5,
        spmSpeechMikeLFH6274 = 621938961,
        spmSpeechMikeLFH6284 = 411240721,
        spmFootControlLFH6212 = 407111953,
        spmFootControlLFH6220 = 407636241,
        spmFootControlVEC = 16713203,
        spmFootControlDVI = 16647667,
        spmSpeechMikeClassicLFH6264 = 410519825,
        spmSpeechMikeClassicLFH6264_52 = 410585361,
        spmSpeechMikeClassicLFH6294 = 412485905,
        spmSpeechMikeClassicLFH6294_52 = 412551441,
        spmSpeechMike2LFH5260 = 344721681,
        spmSpeechMike2LFH5262 = 344852753,
        spmSpeechMike2LFH5270 = 345377041,
        spmSpeechMike2LFH5272 = 345508113,
        spmSpeechMike2LFH5274 = 345639185,
        spmSpeechMike2LFH5276 = 345770257,
        spmSpeechMike2LFH5280 = 346032401,
        spmSpeechMike2LFH5282 = 346163473,
        spmSpeechMike2LFH5284 = 346294545,
        spmFootControlLFH2330 = 152701201,
        spmSpeechMikeLFH6170_LFH0210 = 65536,
        spmSpeechMikeLFH6173_LFH6174 = 131072,
        spmSpeechMikeLFH6164 = 67108864,
        spmSpeechMikeLFH6164_52 = 134217728,
        spmAllSpeechMikeSerial = 71,
        spmAllFootControlSerial = 72,
        spmSpeechMikeAir3020 = 197921041,
        spmSpeechMikeAir3010 = 197265681,
        spmSpeechMikeAir3000 = 196610321,
        spmSpeechMikeIII3300 = 216271121,
        spmSpeechMikeIII3310 = 216926481,
        spmSpeechMikeIII3320 = 217581841,
        spmSpeechMikeIII3200 = 209717521,
        spmSpeechMikeIII3210 = 210372881,
        spmSpeechMikeIII3220 = 211028241,
        spmSpeechMikeIII3100 = 203163921,
        spmSpeechMikeIII3110 = 203819281,
        spmSpeechMikePremium3500 = 229378321,
        spmSpeechMikePremium3510 = 230033681,
        spmSpeechMikePremium3520 = 230689041,
        spmSpeechMikePremium3600 = 235931921,
        spmSpeechMikePremium3610 = 236587281,
        spmAllSpeechMikePremiumDevices = 6,
        spmAllSpeechMikePremiumTouchDevices = 8,
        spmSpeechMikePremiumTouch3700 = 242485521,
        spmSpeechMikePremiumTouch3710 = 243140881,
        spmSpeechMikePremiumTouch3720 = 243796241,
        spmSpeechMikePremiumTouch3800 = 249039121,
        spmSpeechMikePremiumTouch3810 = 249694481,
        spmSpeechMikePremiumTouch3820 = 250349841,
        spmAllSpeechMikePremiumAirDevices = 9,
        spmSpeechMikePremiumAir4000 = 262146321,
        /// <summary>
        /// This negative value is an ordinary int member and should be left as written.
        /// </summary>
        spmSpeechMikePremiumAir4010 = -89257711,
        spmAllSpeechOneDevices = 10,
        spmSpeechOne6000 = 393283857,
    }
}
