using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Comparer for the Context of Use class that checks only the Priority Number and Code properties are equal,
    /// and that all keywords are in both Context of Uses keyword lists.
    /// </summary>
    /// <seealso cref="IEqualityComparer{T}" />
    internal class ContextOfUsePriorityNumberComparer : IEqualityComparer<ContextOfUse>
    {
        /// <summary>
        /// Two contexts of use match when Code and PriorityNumber are equal and neither keyword
        /// list holds a keyword absent from the other, compared through the keyword's own Equals
        /// and GetHashCode.
        /// </summary>
        public bool Equals(ContextOfUse cou1, ContextOfUse cou2)
        {
            if (cou1 is null && cou2 is null)
            {
                return true;
            }
            else if (cou1 is null || cou2 is null)
            {
                return false;
            }

            if (!string.Equals(cou1.Code, cou2.Code) || (cou1.PriorityNumber != cou2.PriorityNumber))
            {
                return false;
            }

            // Except runs in both directions, so a keyword present in only one list is always seen.
            if (cou1.Keywords.Count >= cou2.Keywords.Count)
            {
                return !cou1.Keywords.Except(cou2.Keywords).Any() && !cou2.Keywords.Except(cou1.Keywords).Any();
            }
            else
            {
                return !cou2.Keywords.Except(cou1.Keywords).Any() && !cou1.Keywords.Except(cou2.Keywords).Any();
            }
        }

        /// <summary>
        /// Hashes only Code and PriorityNumber, which Equals always requires to match, so equal
        /// contexts of use always share a hash.
        /// </summary>
        public int GetHashCode(ContextOfUse cou)
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + (cou.Code == null ? 0 : cou.Code.GetHashCode());
                hash = hash * 23 + (cou.PriorityNumber == null ? 0 : cou.PriorityNumber.GetHashCode());
                return hash;
            }
        }
    }

    /// <summary>
    /// Class to store information about Context of Use Keywords.
    /// </summary>
    public class ContextOfUseKeyword : IEquatable<ContextOfUseKeyword>
    {
        /// <summary>
        /// Context Of Use Id this keyword belongs to.
        /// </summary>
        public long ContextOfUseId
        {
            get;
            set;
        }

        /// <summary>
        /// Keyword ID.
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Code of the Keyword.
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Code System of the Keyword.
        /// This is the 'codeSystem' attribute within the context of use keywordCode.
        /// </summary>
        public string CodeSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Term is pre-defined in the Common Vocabularies. If false, term is sender-defined (not in the Common Vocabularies).
        /// </summary>
        public bool IsPreDefined { get; private set; }

        /// <summary>
        /// Code is compared ordinally and code systems go through CodeSystemEquals, so a version
        /// difference is ignored only when both keywords are pre-defined.
        /// </summary>
        public bool Equals(ContextOfUseKeyword other)
        {
            if (other == null)
            {
                return false;
            }

            return Code == other.Code && CodeSystemEquals(other);
        }

        public override bool Equals(object obj) => Equals(obj as ContextOfUseKeyword);

        /// <summary>
        /// The hash always strips the version, so keywords matched by CodeSystemEquals share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            var code = Code;
            var codeSystem = CodeSystemWithoutVersion();

            return (code, codeSystem).GetHashCode();
        }

        /// <summary>
        /// Checks that codeSystems are equal. If both ContextOfUseKeywords are pre-defined, codeSystem will be compared without version.
        /// </summary>
        /// <param name="otherContextOfUseKeyword"></param>
        /// <returns></returns>
        public bool CodeSystemEquals(ContextOfUseKeyword otherContextOfUseKeyword)
        {
            // Both keywords must be pre-defined; if either is sender-defined, the full code
            // systems must match exactly.
            if (otherContextOfUseKeyword.IsPreDefined && IsPreDefined)
            {
                return otherContextOfUseKeyword.CodeSystemWithoutVersion() == this.CodeSystemWithoutVersion();
            }
            return otherContextOfUseKeyword.CodeSystem == this.CodeSystem;
        }

        /// <summary>
        /// Removes version part from codeSystem. For example:
        /// Old CodeSystem: '2.16.840.1.113883.3.989.2.1.3.19.1.3.13' -> New CodeSystem: '2.16.840.1.113883.3.989.2.1.3.19.1.3'
        /// </summary>
        /// <returns>CodeSystem without last version.</returns>
        public string CodeSystemWithoutVersion()
        {
            // A null or empty code system is returned unchanged instead of being cut.
            if (string.IsNullOrEmpty(this.CodeSystem))
            {
                return CodeSystem;
            }

            var position = CodeSystem.LastIndexOf(".", StringComparison.InvariantCulture);

            // With no dot, the whole code system counts as having no version part and is returned
            // as is.
            if (position != -1)
            {
                return CodeSystem.Substring(0, position);
            }

            return CodeSystem;
        }

        /// <summary>
        /// Compare ContextOfUse CodeSystem to CV CodeSystems. Set the Keyword's IsPreDefined property based on sender CV usage.
        /// </summary>
        /// <param name="cvLookup"></param>
        public void CheckIfSenderDefined(CvFileList cvLookup) => IsPreDefined = (cvLookup.GetByOid(CodeSystem)?.ShortName) != null;
    }

    /// <summary>
    /// Comparer for Context of Use Keywords that compares only their code systems.
    /// </summary>
    internal class ContextOfUseKeywordCodeSystemEqualityComparer : IEqualityComparer<ContextOfUseKeyword>
    {
        /// <summary>
        /// Checks that Code Systems are equal.
        /// If one ContextOfUse Keyword is pre-defined and the other one is not, the full code systems are compared.
        /// If CouKeyword1 is pre-defined and CouKeyword2 is pre-defined the code system comparison will ignore version.
        /// </summary>
        /// <param name="couKeyword1"></param>
        /// <param name="couKeyword2"></param>
        /// <returns></returns>
        public bool Equals(ContextOfUseKeyword couKeyword1, ContextOfUseKeyword couKeyword2)
        {
            if (couKeyword1 is null && couKeyword2 is null)
            {
                return true;
            }
            else if (couKeyword1 is null || couKeyword2 is null)
            {
                return false;
            }

            // Default comparison
            return couKeyword1.CodeSystemEquals(couKeyword2);
        }

        /// <summary>
        /// Both branches hash the code system without version, and a null CodeSystem hashes as 0.
        /// </summary>
        public int GetHashCode(ContextOfUseKeyword couKeyword)
        {
            if (!couKeyword.IsPreDefined)
            {
                return couKeyword.CodeSystemWithoutVersion()?.GetHashCode() ?? 0;
            }
            else
            {
                return (couKeyword.CodeSystemWithoutVersion())?.GetHashCode() ?? 0;
            }
        }
    }
}
