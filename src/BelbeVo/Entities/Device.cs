/*
 * Pairs a Guid with a readable description; both can be replaced after construction through their
 * setters, and nothing here checks the Guid for uniqueness.
 */
using System;

namespace BelbeVo.Entities
{
    public class Device
    {
        private Guid guid;
        private string description;
        public Device(Guid guid, string description)
        {
            this.guid = guid;
            this.description = description;
        }
        public string Description
        {
            get
            {
                return description;

            }
            set
            {
                description = value;
            }
        }
        public Guid Guid
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }
    }
}
