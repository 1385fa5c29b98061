/*
 * Plain profile record for the app user, stored whole by UserRepository in a local cache; the two
 * flags record EULA acceptance and whether details were saved.
 */
using Newtonsoft.Json;

namespace HNote.Data.Models
{
    public class UserDetailsModel
    {

        public UserDetailsModel()
        {

        }


        public bool EulaAccepted { get; set; }
        public bool UserDetailsSaved { get; set; }

        public string Name { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public bool OnVessel { get; set; }
        public string VesselName { get; set; }
        public string ImoNumber { get; set; }
        public string Occupation { get; set; }
        public string HomeCountry { get; set; }

    }
}
