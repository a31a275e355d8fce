/*
 * Tracks one file's load for data binding: its path, a file name derived from the path, a line
 * count, a status and error text. Setting Status raises PropertyChanged for both Status and
 * DisplayStatus, because DisplayStatus is computed from Status and LinesLoaded. ErrorMessage
 * raises only its own change. LinesLoaded and FilePath raise nothing, so a bound view sees a new
 * line count only after the next Status change.
 */
using Morph.CSContracts.Util;
using System.ComponentModel;
using System.IO;
using System.Threading;

internal sealed class FileLoadItem : INotifyPropertyChanged
{
    private int mLinesLoaded;
    private string mFullFilePath = string.Empty;
    private string mFileName;
    private FileLoadStatus mStatus;
    private string mErrorMessage = string.Empty;
    private PropertyChangedEventHandler propertyChanged;

    public FileLoadItem(string fullFilePath)
    {
        FilePath = fullFilePath;
    }

    public int LinesLoaded
    {
        get { return mLinesLoaded; }
        // No change notification here; set the count before Status so the DisplayStatus refresh
        // shows the final number.
        set { mLinesLoaded = value; }
    }

    public bool IsFailed
    {
        get
        {
            return Status == FileLoadStatus.Failed;
        }
    }

    /// <summary>
    /// None gives an empty string, Loading gives "[ ? ]" and Failed gives "[ X ]". Any other status
    /// gives the line count, so 1200 becomes "1200".
    /// </summary>
    public string DisplayStatus
    {
        get
        {
            if (Status == FileLoadStatus.None)
            {
                return string.Empty;
            }
            else if (Status == FileLoadStatus.Loading)
            {
                return "[ ? ]";
            }
            else if (Status == FileLoadStatus.Failed)
            {
                return "[ X ]";
            }
            return LinesLoaded.ToString();
        }
    }

    public string FilePath
    {
        get { return mFullFilePath; }
        set
        {
            mFullFilePath = value;
            // The name is recomputed on every path change; "logs\run.txt" gives "run.txt".
            // FileName has no public setter, so the two stay consistent.
            FileName = Path.GetFileName(mFullFilePath);
        }
    }

    public string FileName
    {
        get { return mFileName; }
        private set { mFileName = value; }
    }

    public FileLoadStatus Status
    {
        get { return mStatus; }
        set
        {
            mStatus = value;
            OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            OnPropertyChanged(new PropertyChangedEventArgs("DisplayStatus"));
        }
    }

    public string ErrorMessage
    {
        get { return mErrorMessage; }
        set
        {
            mErrorMessage = value;
            OnPropertyChanged(new PropertyChangedEventArgs("ErrorMessage"));
        }
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            // Delegate.Combine builds the new invocation list, and the compare-and-swap stores it
            // only if no other thread replaced the field meanwhile, retrying otherwise.
            PropertyChangedEventHandler handler = propertyChanged;
            PropertyChangedEventHandler oldValue;
            do
            {
                oldValue = handler;
                PropertyChangedEventHandler newValue = (PropertyChangedEventHandler)System.Delegate.Combine(oldValue, value);
                handler = Interlocked.CompareExchange(ref propertyChanged, newValue, oldValue);
            } while (handler != oldValue);
        }
        remove
        {
            PropertyChangedEventHandler handler = propertyChanged;
            PropertyChangedEventHandler oldValue;
            do
            {
                oldValue = handler;
                PropertyChangedEventHandler newValue = (PropertyChangedEventHandler)System.Delegate.Remove(oldValue, value);
                handler = Interlocked.CompareExchange(ref propertyChanged, newValue, oldValue);
            } while (handler != oldValue);
        }
    }

    /// <summary>
    /// Raises the event with the given arguments and does nothing when no handler is attached.
    /// </summary>
    public void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (propertyChanged != null)
        {
            propertyChanged(this, e);
        }
    }

    #endregion INotifyPropertyChanged
}
