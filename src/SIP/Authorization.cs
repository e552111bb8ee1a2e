/*
 * Holds a realm, username and passphrase together as plain public fields.
 */
namespace SIP
{
    public class Authorization
    {
        public string realm;
        public string username;
        public string passphrase;

        public Authorization( string realm, string username, string passphrase )
        {
            this.realm = realm;
            this.username = username;
            this.passphrase = passphrase;
        }
    }
}
