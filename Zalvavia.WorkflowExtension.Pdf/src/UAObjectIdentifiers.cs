/*
 * Extends BouncyCastle's UAObjectIdentifiers with further object identifiers, each formed by
 * appending arcs to UaOid or to another identifier in this list.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.UA;

namespace Zalvavia.Workflow.Extension.Pdf
{
    /// <summary>
    /// Abstract with a protected constructor, so it is only used through its static fields.
    /// </summary>
    public abstract class UAObjectIdentifiers : Org.BouncyCastle.Asn1.UA.UAObjectIdentifiers
    {
        protected UAObjectIdentifiers() : base() { }
        /// <summary>
        /// Branch appends arcs to its parent: Dstu4145WithGost34311pb163 is UaOid followed by
        /// 1.3.1, then 1, then 2.0. Static fields initialise in order, so each parent must come
        /// before its children.
        /// </summary>
        public static readonly DerObjectIdentifier
            Gost34311 = UaOid.Branch("1.2.1"),
            Dstu4145WithGost34311 = UaOid.Branch("1.3.1"),
            Dstu4145WithGost34311pb = Dstu4145WithGost34311.Branch("1"),
            Dstu4145WithGost34311onb = Dstu4145WithGost34311.Branch("2"),
            Dstu4145WithGost34311pb163 = Dstu4145WithGost34311pb.Branch("2.0"),
            Dstu4145WithGost34311pb167 = Dstu4145WithGost34311pb.Branch("2.1"),
            Dstu4145WithGost34311pb173 = Dstu4145WithGost34311pb.Branch("2.2"),
            Dstu4145WithGost34311pb179 = Dstu4145WithGost34311pb.Branch("2.3"),
            Dstu4145WithGost34311pb191 = Dstu4145WithGost34311pb.Branch("2.4"),
            Dstu4145WithGost34311pb233 = Dstu4145WithGost34311pb.Branch("2.5"),
            Dstu4145WithGost34311pb257 = Dstu4145WithGost34311pb.Branch("2.6"),
            Dstu4145WithGost34311pb307 = Dstu4145WithGost34311pb.Branch("2.7"),
            Dstu4145WithGost34311pb367 = Dstu4145WithGost34311pb.Branch("2.8"),
            Dstu4145WithGost34311pb431 = Dstu4145WithGost34311pb.Branch("2.9"),
            Dstu4145WithGost34311onb173 = Dstu4145WithGost34311onb.Branch("2.0"),
            Dstu4145WithGost34311onb179 = Dstu4145WithGost34311onb.Branch("2.1"),
            Dstu4145WithGost34311onb191 = Dstu4145WithGost34311onb.Branch("2.2"),
            Dstu4145WithGost34311onb233 = Dstu4145WithGost34311onb.Branch("2.3"),
            Dstu4145WithGost34311onb431 = Dstu4145WithGost34311onb.Branch("2.4"),
            Dstu4145WithDstu7564 = UaOid.Branch("1.3.6");
    }
}
