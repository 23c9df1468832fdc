// Stand-in for IdentityResult of the Microsoft.AspNet.Identity.Core package, which is not served here:
// only the members that this project calls.
using System.Collections.Generic;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            this.Errors = errors;
            this.Succeeded = errors.Length == 0;
        }

        public static IdentityResult Success
        {
            get { return new IdentityResult(); }
        }

        public bool Succeeded { get; private set; }

        public IEnumerable<string> Errors { get; private set; }
    }
}
