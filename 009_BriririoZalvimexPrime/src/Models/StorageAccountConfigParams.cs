/*
 * Storage account URL, user name, key and share name: the values AddStorageAccountInfo takes as
 * separate strings.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    using System.ServiceModel;

  
    public class StorageAccountConfigParams
    {
        public string StorageAccountUrl { get; set; }
        public string StorageAccountUserName { get; set; }

        public string StorageAccountKey { get; set; }
        public string ShareName { get; set; }

    }
}
