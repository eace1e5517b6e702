/*
 * Declares two delegate types with identical signatures, each taking a SpeechRecognitionLanguage
 * and an InputDevice; the using alias makes InputDevice the type from PELVOVAN.CentralRepository.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputDevice = PELVOVAN.CentralRepository.InputDevice;
using log4net;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Apps.Administration.Properties;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Reporting;

public delegate void SpeechLanguageDeviceCallback(SpeechRecognitionLanguage speechRecognitionLanguage, InputDevice inputDevice);
public delegate void SpeechLanguageDeviceHandler(SpeechRecognitionLanguage speechRecognitionLanguage, InputDevice inputDevice);
