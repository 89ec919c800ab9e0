/*
 * Holds an optional nested Conainter and exposes its Creation and TimeStamp strings through
 * read-only properties that return null instead of throwing when Container is unset.
 */
namespace EzModel.Data.Entity
{
    public class ChannelInfoExtension
    {
        public class Conainter
        {
            public string Creation;
            public string TimeStamp;
        }

        public Conainter Container { get; set; }

        public string Creation
        {
            get
            {
                return Container == null ? null : Container.Creation;
            }
        }

        public string TimeStamp
        {
            get
            {
                return Container == null ? null : Container.TimeStamp;
            }
        }
    }
}
