/*
 * Holds a fixed country code and name pair; ToString returns the name, so a list or combo box
 * showing Country objects displays the name while code reads CountryCode.
 */
namespace BelbeVo.Entities
{
    public class Country
    {
        private string countryCode;
        private string countryName;
        public Country(string countryCode, string countryName)
        {
            this.countryCode = countryCode;
            this.countryName = countryName;
        }

        public override string ToString()
        {
            return this.countryName;
        }
        public string CountryCode
        {
            get
            {
                return this.countryCode;
            }
        }
        public string CountryName
        {
            get
            {
                return this.countryName;
            }
        }
    }
}
