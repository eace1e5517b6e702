using System;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// One grammar the user has added to the reporting session, as shown in the grammar list:
    /// the id the engine gave it, the file it was loaded from and whether it is active.
    /// </summary>
    public class GrammarData : ViewModelBase
    {
        private bool _isActivated;

        public GrammarData(Guid pelvovanId, string fileName, bool isActivated)
        {
            PELVOVANId = pelvovanId;
            FileName = fileName;
            _isActivated = isActivated;
        }

        public Guid PELVOVANId { get; private set; }

        public string FileName { get; private set; }

        public bool IsActivated
        {
            get { return _isActivated; }
            set { SetProperty(ref _isActivated, value, "IsActivated"); }
        }
    }
}
