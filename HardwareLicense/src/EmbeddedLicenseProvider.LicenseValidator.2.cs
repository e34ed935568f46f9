/*
 * Restores licence state from a byte blob: TryReadBlob reads a length-prefixed leading segment,
 * decodes the remaining bytes as UTF-16 text, and walks that text as alternating key and value
 * items separated by '|'. Each key is matched first by StringHasher.ComputeStringHash and then by
 * exact comparison with a string from EmbeddedResources.CipherFactory.GetString. Its value goes
 * through ParseFlag, ParseValue, ParseText or ParseCustomValue into the matching LicenseValidator
 * member, while one key instead carries a nested list that fills CustomProperties. After the loop
 * two fixed rules adjust the parsed members, and success needs at least one counted key and no
 * exception.
 */
namespace HardwareLicense;

using System;
using System.ComponentModel;
using System.IO;
using System.Text;

#pragma warning disable CS0168
#pragma warning disable CS8602
#pragma warning disable CS8603
#pragma warning disable CS8604
#pragma warning disable CS0219

internal partial class EmbeddedLicenseProvider : LicenseProvider
{
    internal partial class LicenseValidator
    {
        /// <summary>
        /// Returns true only when the payload decoded, at least one key from the counted set was
        /// applied, and nothing threw; any exception or a blob with no counted key gives false.
        /// Members whose keys are absent from the blob are not reset by this method, so they keep
        /// whatever values they held before the call. Assignments happen while parsing, so a false
        /// result can still leave some members changed, both collections cleared, and
        /// CustomProperties partly filled.
        /// </summary>
        internal bool TryReadBlob(byte[] l)
        {
            // Every failure inside lands in the catch below and becomes a false result instead of
            // reaching the caller. That covers a null array, which the MemoryStream constructor
            // rejects, a truncated array, and any exception thrown by a Parse helper or by
            // CustomProperties.Add.
            try
            {
                // The stream wraps l directly. Its Length is the full array length, which is used
                // below to size the trailing text segment.
                var m = new MemoryStream(l);
                var n = new BinaryReader(m);
                m.Position = 0;
                // ReadInt32 reads four bytes in little-endian order as the length of the leading
                // segment, and ReadBytes then takes that many bytes. An array shorter than four
                // bytes throws EndOfStreamException and a negative length throws
                // ArgumentOutOfRangeException, and both end in false. A length larger than what
                // remains makes ReadBytes return only the bytes available, so o.Length is the
                // count actually read.
                var o = n.ReadBytes(n.ReadInt32());
                // Everything after the prefix and the leading segment is the text payload. Because
                // o.Length is the count actually read, this length equals exactly the bytes still
                // left in the stream. Example: a 60-byte array whose prefix holds 16 gives 60 - 4
                // - 16 = 40 bytes, which decode below to 20 UTF-16 characters.
                var p = n.ReadBytes((int)(m.Length - 4 - o.Length));
                // Closing the reader also closes the MemoryStream it wraps. Both byte arrays were
                // already returned by ReadBytes, and nothing after this line reads from the
                // stream.
                n.Close();
                // Encoding.Unicode is UTF-16 little-endian, so the keys compare equal below only
                // if the blob's text was written with that same encoding.
                var q = Encoding.Unicode.GetString(p, 0, p.Length);
                {
                    // Both collections are emptied before any key is examined, so entries from an
                    // earlier call do not carry over into this parse. This method itself adds
                    // nothing back to RegisteredEntries, and only the nested-list key below adds
                    // to CustomProperties.
                    RegisteredEntries.Clear();
                    CustomProperties.Clear();
                    // Assigned only in the case that reads the nested property list; every other
                    // case leaves it untouched.
                    string[] items;

                    // Splitting on '|' yields keys at even indexes, each followed by its value at
                    // the next odd index. String.Split keeps empty items, so an empty key or value
                    // still occupies its slot and the pairing stays aligned.
                    var r = q.Split('|');
                    // Becomes true once any key from the counted set is applied, and decides the
                    // result after the loop. Seven of the recognised keys are applied without
                    // setting it.
                    var t = false;
                    // Integer division pairs the items and drops an odd trailing item. Example:
                    // "A|1|B|2|C" splits into five items and r.Length / 2 is 2, so the pairs (A,1)
                    // and (B,2) are read and C is ignored. An empty payload splits into one empty
                    // item, so the loop runs zero times and the result is false.
                    for (var i = 0; i < r.Length / 2; i++)
                    {
                        // When the same key appears more than once, each later pair overwrites the
                        // member set by an earlier one, so the last occurrence wins.
                        var key = r[i * 2];
                        // The hash only narrows the choice to one case. Each case still compares
                        // the key with its exact expected string, so a different key that shares a
                        // hash reaches break and is ignored. Keys matching no case are skipped the
                        // same way, which means unknown pairs never cause a failure by themselves.
                        switch (StringHasher.ComputeStringHash(key))
                        {
                            case 20019890:
                                // The same shape repeats in every case. On an exact match the
                                // converted value is stored, t is set, and continue moves straight
                                // to the next pair. On a mismatch, break leaves only the switch,
                                // so the loop still goes on to the next pair.
                                if (key == EmbeddedResources.CipherFactory.GetString(7264))
                                {
                                    Flag03 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 104837874:
                                if (key == EmbeddedResources.CipherFactory.GetString(7966))
                                {
                                    Flag22 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 135470184:
                                if (key == EmbeddedResources.CipherFactory.GetString(7508))
                                {
                                    Flag15 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 445053752:
                                if (key == EmbeddedResources.CipherFactory.GetString(7328))
                                {
                                    Flag06 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 478474282:
                                if (key == EmbeddedResources.CipherFactory.GetString(9216))
                                {
                                    // Cases differ mainly in the converter: ParseText feeds the
                                    // Text members, ParseValue the Value members, ParseFlag the
                                    // Flag members and ParseCustomValue the CustomValue member.
                                    // Each converter receives the raw value item, which never
                                    // contains '|' because the split above consumed every
                                    // separator.
                                    Text15 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 545329017:
                                if (key == EmbeddedResources.CipherFactory.GetString(8098))
                                {
                                    // What a Value member can hold, and whether a malformed item
                                    // throws, depends on ParseValue. If it throws, the catch turns
                                    // the whole call into false.
                                    Value07 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 568217146:
                                if (key == EmbeddedResources.CipherFactory.GetString(8722))
                                {
                                    Flag41 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 581359287:
                                if (key == EmbeddedResources.CipherFactory.GetString(8642))
                                {
                                    Flag39 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 585204861:
                                if (key == EmbeddedResources.CipherFactory.GetString(7846))
                                {
                                    Value04 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 592646857:
                                if (key == EmbeddedResources.CipherFactory.GetString(9312))
                                {
                                    Flag43 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 606797184:
                                if (key == EmbeddedResources.CipherFactory.GetString(8334))
                                {
                                    Flag30 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 718688979:
                                if (key == EmbeddedResources.CipherFactory.GetString(8134))
                                {
                                    Flag25 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 767945385:
                                if (key == EmbeddedResources.CipherFactory.GetString(9108))
                                {
                                    Text13 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 827962248:
                                if (key == EmbeddedResources.CipherFactory.GetString(7498))
                                {
                                    // Flag14 is stored without setting t, and so are the keys for
                                    // Flag08, Flag09, Flag10, Flag11, Flag17 and Flag26. A blob
                                    // whose only recognised keys are among these seven still
                                    // updates those members but ends with a false result.
                                    Flag14 = ParseFlag(r[i * 2 + 1]);
                                    continue;
                                }

                                break;
                            case 865131767:
                                if (key == EmbeddedResources.CipherFactory.GetString(7382))
                                {
                                    // Stored without counting toward t, like Flag14.
                                    Flag08 = ParseFlag(r[i * 2 + 1]);
                                    continue;
                                }

                                break;
                            case 900209308:
                                if (key == EmbeddedResources.CipherFactory.GetString(8308))
                                {
                                    Flag29 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 921792883:
                                if (key == EmbeddedResources.CipherFactory.GetString(7700))
                                {
                                    Value02 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1009062057:
                                if (key == EmbeddedResources.CipherFactory.GetString(7392))
                                {
                                    // Also stored without counting toward t.
                                    Flag09 = ParseFlag(r[i * 2 + 1]);
                                    continue;
                                }

                                break;
                            case 1110672094:
                                if (key == EmbeddedResources.CipherFactory.GetString(7744))
                                {
                                    Value03 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1114012266:
                                if (key == EmbeddedResources.CipherFactory.GetString(7160))
                                {
                                    Flag02 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1266428472:
                                if (key == EmbeddedResources.CipherFactory.GetString(8618))
                                {
                                    Flag38 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1307306598:
                                if (key == EmbeddedResources.CipherFactory.GetString(7422))
                                {
                                    Flag12 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1418215167:
                                if (key == EmbeddedResources.CipherFactory.GetString(9430))
                                {
                                    Text18 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1529973190:
                                if (key == EmbeddedResources.CipherFactory.GetString(9342))
                                {
                                    Value09 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1530768475:
                                if (key == EmbeddedResources.CipherFactory.GetString(8874))
                                {
                                    Text08 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1566088346:
                                if (key == EmbeddedResources.CipherFactory.GetString(8552))
                                {
                                    Flag36 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1577659113:
                                if (key == EmbeddedResources.CipherFactory.GetString(8416))
                                {
                                    Flag32 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1580883797:
                                if (key == EmbeddedResources.CipherFactory.GetString(8044))
                                {
                                    Value06 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1711424104:
                                if (key == EmbeddedResources.CipherFactory.GetString(8836))
                                {
                                    Text07 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1788880138:
                                if (key == EmbeddedResources.CipherFactory.GetString(9072))
                                {
                                    Text12 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1803919441:
                                if (key == EmbeddedResources.CipherFactory.GetString(7284))
                                {
                                    Flag04 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1887403243:
                                if (key == EmbeddedResources.CipherFactory.GetString(8798))
                                {
                                    Text06 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1948885302:
                                if (key == EmbeddedResources.CipherFactory.GetString(8442))
                                {
                                    Flag33 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 1969924043:
                                if (key == EmbeddedResources.CipherFactory.GetString(8026))
                                {
                                    Flag23 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2112138135:
                                if (key == EmbeddedResources.CipherFactory.GetString(7414))
                                {
                                    // Also applied without setting t, so it cannot make the blob
                                    // acceptable by itself.
                                    Flag11 = ParseFlag(r[i * 2 + 1]);
                                    continue;
                                }

                                break;
                            case 2157216079:
                                if (key == EmbeddedResources.CipherFactory.GetString(7306))
                                {
                                    Flag05 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2181350278:
                                if (key == EmbeddedResources.CipherFactory.GetString(8924))
                                {
                                    Text09 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2196199382:
                                if (key == EmbeddedResources.CipherFactory.GetString(8206))
                                {
                                    Flag27 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2243127280:
                                if (key == EmbeddedResources.CipherFactory.GetString(7446))
                                {
                                    Flag13 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2261944677:
                                if (key == EmbeddedResources.CipherFactory.GetString(8254))
                                {
                                    Flag28 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2310312375:
                                if (key == EmbeddedResources.CipherFactory.GetString(9030))
                                {
                                    Text11 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2391400326:
                                if (key == EmbeddedResources.CipherFactory.GetString(7402))
                                {
                                    // Another of the seven keys that do not count toward t.
                                    Flag10 = ParseFlag(r[i * 2 + 1]);
                                    continue;
                                }

                                break;
                            case 2437347485:
                                if (key == EmbeddedResources.CipherFactory.GetString(8156))
                                {
                                    Value08 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2438049444:
                                if (key == EmbeddedResources.CipherFactory.GetString(9268))
                                {
                                    Text16 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2448699864:
                                if (key == EmbeddedResources.CipherFactory.GetString(8682))
                                {
                                    Flag40 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2487790524:
                                if (key == EmbeddedResources.CipherFactory.GetString(7116))
                                {
                                    Flag01 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2502277006:
                                if (key == EmbeddedResources.CipherFactory.GetString(8190))
                                {
                                    // Stored without counting toward t. The value set here may not
                                    // survive: after the loop Flag26 is forced to false whenever
                                    // any of Flag20 to Flag25 ended up true.
                                    Flag26 = ParseFlag(r[i * 2 + 1]);

                                    continue;
                                }

                                break;
                            case 2646978952:
                                if (key == EmbeddedResources.CipherFactory.GetString(7530))
                                {
                                    Flag16 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2723053036:
                                if (key == EmbeddedResources.CipherFactory.GetString(7990))
                                {
                                    Value05 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2761840141:
                                if (key == EmbeddedResources.CipherFactory.GetString(8588))
                                {
                                    Flag37 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2805904416:
                                if (key == EmbeddedResources.CipherFactory.GetString(7558))
                                {
                                    // The last of the seven keys whose assignment leaves t
                                    // unchanged.
                                    Flag17 = ParseFlag(r[i * 2 + 1]);
                                    continue;
                                }

                                break;
                            case 2820199188:
                                if (key == EmbeddedResources.CipherFactory.GetString(9160))
                                {
                                    Text14 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2834613443:
                                if (key == EmbeddedResources.CipherFactory.GetString(7642))
                                {
                                    Value01 = ParseValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2918501538:
                                if (key == EmbeddedResources.CipherFactory.GetString(7608))
                                {
                                    Flag18 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2918989628:
                                if (key == EmbeddedResources.CipherFactory.GetString(8506))
                                {
                                    Flag35 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 2936070579:
                                if (key == EmbeddedResources.CipherFactory.GetString(7814))
                                {
                                    // Flag20 through Flag25 each count toward t, and together they
                                    // drive the Flag26 rule after the loop.
                                    Flag20 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3058570484:
                                if (key == EmbeddedResources.CipherFactory.GetString(8982))
                                {
                                    Text10 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3145261351:
                                if (key == EmbeddedResources.CipherFactory.GetString(7578))
                                {
                                    Text04 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3180026064:
                                if (key == EmbeddedResources.CipherFactory.GetString(7776))
                                {
                                    Flag19 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3238803196:
                                if (key == EmbeddedResources.CipherFactory.GetString(7890))
                                {
                                    Flag21 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3296817500:
                                if (key == EmbeddedResources.CipherFactory.GetString(7676))
                                {
                                    Text05 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3413177948:
                                if (key == EmbeddedResources.CipherFactory.GetString(7236))
                                {
                                    // Text02 matters beyond its own key, because after the loop
                                    // its value is copied into Text01 whenever Flag03 is true.
                                    Text02 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3578349894:
                                if (key == EmbeddedResources.CipherFactory.GetString(7922))
                                {
                                    // CustomValue has its own converter, ParseCustomValue, and
                                    // counts toward t like most other keys.
                                    CustomValue = ParseCustomValue(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3663833488:
                                if (key == EmbeddedResources.CipherFactory.GetString(7472))
                                {
                                    Text03 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3725039731:
                                if (key == EmbeddedResources.CipherFactory.GetString(9386))
                                {
                                    Text17 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3766705174:
                                if (key == EmbeddedResources.CipherFactory.GetString(7354))
                                {
                                    Flag07 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 3787190570:
                                if (key == EmbeddedResources.CipherFactory.GetString(8766))
                                {
                                    Flag42 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 4089252948:
                                if (key == EmbeddedResources.CipherFactory.GetString(7194))
                                {
                                    // A Text01 read here can be replaced after the loop when
                                    // Flag03 is true, whatever the order of the two keys in the
                                    // blob.
                                    Text01 = ParseText(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 4131286423:
                                if (key == EmbeddedResources.CipherFactory.GetString(8368))
                                {
                                    Flag31 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 4135312871:
                                if (key == EmbeddedResources.CipherFactory.GetString(8074))
                                {
                                    Flag24 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                            case 4160077375:
                                if (key == EmbeddedResources.CipherFactory.GetString(9456))
                                {
                                    // t is set before the nested list is parsed, so this key
                                    // counts even when its list is empty. If ParseText or an Add
                                    // call throws, the catch still returns false.
                                    t = true;
                                    // The outer split already removed every raw '|' from the value
                                    // item, so any separators in this nested list come from the
                                    // string ParseText returns. The list uses the same alternating
                                    // name and value layout as the outer one.
                                    items = ParseText(r[i * 2 + 1]).Split('|');
                                    // As in the outer loop, an odd trailing item is dropped.
                                    // Example: a nested list of three items yields one property.
                                    for (var j = 0; j < items.Length / 2; j++)
                                    {
                                        // Before each name and value is added, every occurrence of
                                        // one embedded string is replaced by another, and the same
                                        // pair of strings is applied to both. A name that appears
                                        // twice reaches Add twice; how CustomProperties handles
                                        // that decides the outcome, and an exception there ends in
                                        // false.
                                        CustomProperties.Add(
                                            items[j * 2].Replace(EmbeddedResources.CipherFactory.GetString(9486), EmbeddedResources.CipherFactory.GetString(4498)),
                                            items[j * 2 + 1].Replace(EmbeddedResources.CipherFactory.GetString(9486), EmbeddedResources.CipherFactory.GetString(4498)));
                                    }

                                    continue;
                                }

                                break;
                            case 4168188921:
                                if (key == EmbeddedResources.CipherFactory.GetString(8468))
                                {
                                    Flag34 = ParseFlag(r[i * 2 + 1]);

                                    t = true;
                                    continue;
                                }

                                break;
                        }
                    }

                    // Only the counted keys can make t true, so a blob without one is rejected
                    // here. By this point any non-counting keys have already been assigned and
                    // both collections have already been cleared.
                    if (!t)
                        return false;

                    // This rule runs after the loop, so it holds regardless of key order in the
                    // blob. The non-short-circuit | evaluates all six members. Example: Flag22
                    // true and Flag26 parsed as true leaves Flag26 false. If all six are false,
                    // Flag26 keeps the parsed value, or its earlier value if the blob had no key
                    // for it.
                    if (Flag20 | Flag21 | Flag22 | Flag23 | Flag24 | Flag25)
                        Flag26 = false;

                    // When Flag03 is true, Text01 takes Text02's value and overrides any Text01
                    // read from the blob. If the blob had no Text02 key, the value copied is
                    // whatever Text02 held before the call.
                    if (Flag03)
                        Text01 = Text02;

                }
            }
            catch
            {
                // The bare catch discards the exception, so callers see only false and cannot tell
                // a truncated array from a failed conversion.
                return false;
            }

            // Reached only when the loop finished without an exception and at least one counted
            // key was applied.
            return true;
        }
    }
}
