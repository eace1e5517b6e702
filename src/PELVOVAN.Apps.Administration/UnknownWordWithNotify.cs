using System;
using System.ComponentModel;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;

/// <summary>
/// An unknown word of a reporting group as the unknown word grid shows it, and the selected item of
/// UnknownWordPage; a changed grapheme or status is reported to the grid.
/// </summary>
internal sealed class UnknownWordWithNotify : ItemWrapper, INotifyPropertyChanged
{
    private readonly UnknownWord word;

    public UnknownWordWithNotify(UnknownWord word)
    {
        this.word = word;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public UnknownWord Word
    {
        get { return word; }
    }

    public long Id
    {
        get { return word.Id; }
    }

    public string Grapheme
    {
        get { return word.Grapheme; }
        set
        {
            word.Grapheme = value;
            OnPropertyChanged("Grapheme");
        }
    }

    public long ReportingGroupId
    {
        get { return word.ReportingGroupId; }
    }

    public int Count
    {
        get { return word.Count; }
    }

    public UnknownWordStatus Status
    {
        get { return word.Status; }
        set
        {
            word.Status = value;
            OnPropertyChanged("Status");
        }
    }

    public DateTime LastTimeDetected
    {
        get { return word.LastTimeDetected; }
    }

    public UnknownWordOccurrenceCollection Occurrences
    {
        get { return word.Occurrences; }
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
