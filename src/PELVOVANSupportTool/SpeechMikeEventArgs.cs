using System;

/// <summary>
/// What a SpeechMike button press asks for.
/// </summary>
public enum SpeechMikeEventKind
{
    Stop,
    Play,
    Record,
    Rewind,
    Forward,
    EndOfLetter,
    Index,
    Function1,
    Function2,
    Function3,
    Function4
}

/// <summary>
/// The event of a SpeechMike button, raised by <see cref="SpeechMikeDevice"/>.
/// </summary>
public sealed class SpeechMikeEventArgs : EventArgs
{
    private SpeechMikeEventKind kind;

    public SpeechMikeEventKind GetKind()
    {
        return kind;
    }

    public void SetKind(SpeechMikeEventKind value)
    {
        kind = value;
    }
}
