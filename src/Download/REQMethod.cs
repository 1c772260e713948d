/*
 * HTTP method choice: Get is 0 and Post is 1, each described by its verb.
 */
namespace MIVETRO.Web.Download
{  
    using MIVETRO.Attr;
    public enum REQMethod
    {
        [DescriptionEnumAttribute("GET")]
        Get = 0,
        [DescriptionEnumAttribute("POST")]
        Post = 1
    }
}
