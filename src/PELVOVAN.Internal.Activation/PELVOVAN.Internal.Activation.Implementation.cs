/*
 * Groups one session's activation state: the last check time and expiry time, a session id and
 * token, the decoded activation data, a retry count, a status code and message, and error, log and
 * note strings. Every field is marked NonSerialized.
 */
using System;
using PELVOVAN.Internal.Activation;

internal struct ActivationState {
    [NonSerialized]
    public DateTime LastCheckUtc;
    [NonSerialized]
    public Guid SessionId;
    [NonSerialized]
    public string SessionToken;
    [NonSerialized]
    public DateTime ExpiryUtc;
    [NonSerialized]
    public PELVOVANActivationData ActivationData;
    [NonSerialized]
    public int RetryCount;
    [NonSerialized]
    public int StatusCode;
    [NonSerialized]
    public string StatusMessage;
    [NonSerialized]
    public string ErrorDetails;
    [NonSerialized]
    public string LogDetails;
    [NonSerialized]
    public string Notes;
}
