/*
 * Holds a year and week pair as two bindable strings; each setter goes through ViewModelBase.Set,
 * which stores the value and raises PropertyChanged only when it differs.
 */
using GalaSoft.MvvmLight;

namespace HNote.Shared
{
    public class NmViewModel : ViewModelBase
    {
        private string nmYear;
        private string nmWeek;

        public string NmYear
        {
            get
            {
                return this.nmYear;
            }

            set
            {
                Set(ref this.nmYear, value);
            }
        }

        public string NmWeek
        {
            get
            {
                return this.nmWeek;
            }

            set
            {
                Set(ref this.nmWeek, value);
            }
        }
    }
}
