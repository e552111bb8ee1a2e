/*
 * Records a missed SIP call with the caller's display name and address; the time comes from
 * DateTime.Now, local time, when the object is constructed, and all three values are read-only
 * afterwards.
 */
using System;
namespace BelbeVo.Entities
{
    public class MissedSIPCall
    {
        private string displayName;
        private string address;
        private DateTime when;
        public MissedSIPCall(string displayName,string address){
            this.displayName=displayName;
            this.address=address;
            this.when=DateTime.Now;
        }
        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }
        public string Address
        {
            get{
            return address;
            }
        }


        public DateTime When
        {
            get{
            return when;
            }
        }
    }
}
