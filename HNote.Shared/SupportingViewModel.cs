/*
 * Holds an observation text and a named-source flag for binding, each setter raising a property
 * change notification through Set.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace HNote.Shared
{
    public class SupportingViewModel : ViewModelBase
    {
        string observation;
        bool namedSource;

        public string Observation
        {
            get { return observation; }
            set { Set(ref observation, value); }
        }

        public bool NamedSource
        {
            get { return namedSource; }
            set { Set(ref namedSource, value); }
        }
    }
}
