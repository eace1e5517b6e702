namespace PELVOVAN.Reporting.FrontendRemote.Interfaces
{
  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using System.ServiceModel;
  using PELVOVAN.Internal.Core;
  using PELVOVAN.Internal.DataManagement.Collections;
  using PELVOVAN.Internal.DataManagement.SharedClasses;
  using Internal.Common;
  using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

  /// <summary>
  /// Interface IRemoteRecognizer
  /// </summary>
  [ServiceContract(
    ConfigurationName = "IRemoteRecognizer",
    CallbackContract = typeof(IRemoteRecognizerEvents),
    SessionMode = SessionMode.Required,
    Namespace = "http://brivarel.net/2020-08-06/FrontendRemote")]
  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  public interface IRemoteRecognizer
  {
    #region [Operations]

    /// <summary>
    /// Gets the assigned reporting groups by object.
    /// </summary>
    /// <param name="user">The user with the group info.</param>
    /// <returns>Reporting Groups</returns>
    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    ReportingGroupCollection GetAssignedReportingGroupsByObject(User user);

    /// <summary>
    /// Gets a list of assigned reporting groups for the specified user logon name
    /// </summary>
    /// <param name="userLogonName">The user login name</param>
    /// <returns>List of assigned groups</returns>
    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    ReportingGroupCollection GetAssignedReportingGroups(
      string userLogonName);

    /// <summary>
    /// Authenticates a user.
    /// </summary>
    /// <param name="logonName">User logon name.</param>
    /// <param name="password">User password.</param>
    /// <param name="user">The authenticated user without password.</param>
    /// <returns>Authentication result</returns>
    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    AuthenticationResult AuthenticateUser(
      string logonName,
      string password,
      out UserWcf user);

    /// <summary>
    /// Activates a data set for a user, after he logged on.
    /// </summary>
    /// <param name="userName">Name of the user. Used for getting the correct settings.</param>
    /// <param name="inputDeviceType">Device type to activate.</param>
    /// <param name="reportingGroupName">Name of the reporting group / display.</param>
    /// <param name="clientContextProxyIdParam">clientContextProxyId</param>
    /// <param name="clientInforrmation">The client information.</param>
    /// <returns>ActiveSessionInfo</returns>
    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    ActiveSessionInfo SetUpActiveSessionData(
      string userName,
      InputDeviceType inputDeviceType,
      string reportingGroupName,
      string clientContextProxyIdParam,
      string clientInforrmation);

    /// <summary>
    /// Tears down active session data.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void TearDownActiveSessionData();

    [OperationContract(
      Action = "http://brivarel.net/2020-08-06/FrontendRemote/IRemoteRecognizer/Open",
      ReplyAction = "http://brivarel.net/2020-08-06/FrontendRemote/IRemoteRecognizer/OpenResponse")]
    [FaultContract(typeof(ExceptionDetail))]
    [FaultContract(typeof(MaxConnectionsReachedFault))]
    void OpenRecognizer(
      Guid sapiId,
      Guid topicPackageId);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void Emulate(
      string text);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SetCursorSurroundings(
      int position, 
      string text);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SetSelectAndSayContext(
      string visibleText);

    [OperationContract(
      Action = "http://brivarel.net/2020-08-06/FrontendRemote/IRemoteRecognizer/LoadGrammar",
      ReplyAction = "http://brivarel.net/2020-08-06/FrontendRemote/IRemoteRecognizer/LoadGrammarResponse")]
    [FaultContract(typeof(ExceptionDetail))]
    UInt16 LoadGrammarFromMemory(
      byte[] grammar);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    UInt16 LoadSapiFormatGrammarFromMemory(
      byte[] grammar);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    UInt16 LoadWC3FormatGrammarFromMemory(
      byte[] grammar);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void RemoveCustomGrammar(
      UInt16 grammarId);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SwitchGrammarRule(
      UInt16 grammarId,
      string ruleName,
      bool activate);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SetGrammarState(
      UInt16 grammarId,
      bool activate);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SetDictationState(
      bool activate);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void AddWord(
      UInt16 grammarId,
      string ruleName,
      string word,
      string propertyName,
      string propertyValue);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void ClearRule(
      UInt16 grammarId,
      string ruleName);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void Record();

    #region low level methods

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    int AppendAudio(
      byte[] buffer);

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void Stop();

    #endregion

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    List<TextBlockWithContent> GetTextBlocks(
      SRLanguage language,
      string filter);

    [OperationContract]
    Tuple<bool, CommunicationTimeStamps, string, string> RoundtripSynchronous(
      CommunicationTimeStamps communicationTimeStamps,
      string callerMethodName);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(CommunicationTimeStamps))]
    void RoundtripAsynchronous(
      CommunicationTimeStamps communicationTimeStamps,
      string callerMethodName,
      string clientMachineName,
      string clientIpAddress);

    [OperationContract(IsOneWay = true)]
    void LogStringServerSide(string message);

    #region NREC-1525

    [OperationContract(IsOneWay = true)]
    void _FailSafeTest(Guid canary, int action);

    #endregion

    #region Speech Data Acquisition (SDA 2.0)

    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SubmitForAdaptation(byte[] data, int dataLength, Guid speechDocId, int transmissionIndex, bool endOfTransmission);

    #endregion
    /// <summary>
    /// Allows the client to set a specific WAVE Format
    /// </summary>
    /// <param name="waveFormatData">The wave format data.</param>
    [OperationContract]
    [FaultContract(typeof(ExceptionDetail))]
    void SetWaveFormat(byte[] waveFormatData);
    #endregion
  }

  /// <summary>
  /// IRemoteRecognizerEvents
  /// </summary>
  public interface IRemoteRecognizerEvents
  {
    [OperationContract]
    void RecognizedText(
      RecognitionEventArgs args);

    [OperationContract]
    void RaiseCommand(
      CommandEventArgs args);

    [OperationContract]
    void RaiseFalseRecognition(
      FalseRecognitionEventArgs args);

    [OperationContract]
    void RaiseHypothesis(
      HypothesisEventArgs args);

    [OperationContract]
    void RaiseInterference(
      InterferenceEventArgs args);

    [OperationContract]
    void RaiseRecognizerStateChanged(
      RecognizerStateChangeEventArgs args);

    [OperationContract]
    void RaiseStreamStart(
      StreamEventArgs args);

    [OperationContract]
    void RaiseStreamEnd(StreamEndEventArgs args);

    [OperationContract(IsOneWay = true)]
    void RoundtripAsynchronousCx(
      CommunicationTimeStamps communicationTimeStamps,
      string callerMethodName);
  }
}
