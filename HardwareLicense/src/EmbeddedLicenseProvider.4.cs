/*
 * Enforces a usage-count trial limit and checks RSA signatures using its own multi-word integer
 * type. On each timer tick, a callback adds one use and passes the count to SaveLicense. Once the
 * limit and the grace-run rules are met, it marks the host expired, removes its stored license,
 * may show a message, and ends the process. RsaKey loads key parts from XML or RSAParameters into
 * KeyComponent values and does raw modular exponentiation, which VerifyHash uses to check a
 * recovered signature block. KeyComponent keeps an unsigned magnitude as 32-bit words, least
 * significant first, and hands the arithmetic to BigNumberMath.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
namespace HardwareLicense
{
    internal partial class EmbeddedLicenseProvider:LicenseProvider
    {
        /// <summary>
        /// The attribute ties this nested host to EmbeddedLicenseProvider, so the component-model
        /// licensing machinery can find the provider when asked to validate.
        /// </summary>
        [LicenseProvider(typeof(EmbeddedLicenseProvider))]
        class LicenseValidationHost
        {
            private void ValidateLicense()
            {
                // LicenseManager.Validate throws LicenseException when no valid license is
                // granted, so reaching the next line means validation passed.
                System.ComponentModel.LicenseManager.Validate(typeof(EmbeddedLicenseProvider));
            }
        }

        internal partial class TrialUsageMonitor
        {
            /// <summary>
            /// Timer callback that treats each tick as one more use. Everything runs under
            /// LockObject, so overlapping ticks cannot both increment and save the same count or
            /// both run the expiry path.
            /// </summary>
            internal void OnTimerTick(object state)
            {
                lock (LockObject)
                {
                    Usage.UsageCount++;
                    // The host runtime receives the new count before it is saved, so both hold the
                    // same value.
                    AppHost.HostRuntime.GetCurrent().SetUsageCount(Usage.UsageCount);
                    SaveLicense(ref Usage, this.hostType, true, null);
                    // The expiry path starts when the count reaches the limit, not only when it
                    // passes it. With a limit of 10, the tenth tick enters here.
                    if (Usage.UsageCount >= settings.UsageLimit)
                    {
                        // trialCounted ensures this monitor adds at most one expired run, however
                        // many ticks arrive after the limit.
                        if (trialCounted == false)
                        {
                            Trial.ExpiredRuns++;
                            trialCounted = true;
                        }
                        // Because && binds tighter than ||, this reads as two alternatives. With
                        // grace runs enabled, expiry waits until ExpiredRuns reaches
                        // MaxExpiredRuns (MaxExpiredRuns 3 means the third expired run ends it).
                        // With grace runs disabled, the first expired run ends it.
                        if (settings.AllowGraceRuns == true && Trial.MaxExpiredRuns <= Trial.ExpiredRuns || settings.AllowGraceRuns == false && Trial.ExpiredRuns > 0)
                        {
                            // ReportUsageExpired only chooses which status is reported. The rest
                            // of the expiry path is the same either way.
                            if (settings != null && settings.ReportUsageExpired)
                            {
                                AppHost.HostRuntime.GetCurrent().SetStatus(ActivationTypes.ActivationStatus.UsageExpired);
                            }
                            else
                            {
                                AppHost.HostRuntime.GetCurrent().SetStatus(ActivationTypes.ActivationStatus.TrialExpired);
                            }
                            // Where the license is removed from depends on the host kind: the disk
                            // and external-assembly kinds each have their own removal call, and
                            // other kinds keep their license.
                            if (AppHost.HostRuntime.GetCurrent().GetHostKind() == HostPlatform.HostKind.HDD)
                            {
                                AppHost.HostRuntime.GetCurrent().RemoveFromDisk(AppHost.HostRuntime.GetCurrent().GetLicenseTarget());
                            }
                            if (AppHost.HostRuntime.GetCurrent().GetHostKind() == HostPlatform.HostKind.ExternalAssembly)
                            {
                                AppHost.HostRuntime.GetCurrent().RemoveFromAssembly(AppHost.HostRuntime.GetCurrent().GetLicenseTarget());
                            }
                            // Disposing the reminder timer stops further reminder callbacks once
                            // the trial is over.
                            ReminderTimer.Dispose();
                            if (settings.ShowExpiredMessage)
                            {
                                // The count is at least the limit here, so this is zero or
                                // negative and the clamp always gives 0. For example, count 12
                                // with limit 10 gives -2, which becomes 0.
                                int remaining = settings.UsageLimit - Usage.UsageCount;
                                if (remaining < 0)
                                {
                                    remaining = 0;
                                }
                                // The template's tokens are replaced with the current count, the
                                // limit and the clamped remaining uses, in that order.
                                string message = settings.ExpiredMessage;
                                message = message.Replace(MessageTokens.StringResource25, Usage.UsageCount.ToString());
                                message = message.Replace(MessageTokens.StringResource26, settings.UsageLimit.ToString());
                                message = message.Replace(MessageTokens.StringResource17, remaining.ToString());
                                if (settings.TerminateOnExpiry)
                                {
                                    // When terminating, the watchdog timer starts first, with a
                                    // 30000 ms period after WatchdogDelay. Its timer is kept in
                                    // the static Timer2 field, so it is not collected while the
                                    // message is showing.
                                    if (UseWatchdog == true)
                                    {
                                        ClockWatchdog.Timer2 = new Timer(new TimerCallback(new ClockWatchdog().OnTick), null, WatchdogDelay, 30000);
                                    }
                                    try
                                    {
                                        // EnableWindow is a Win32 call, so it only runs on
                                        // Windows. Disabling the main window blocks input to it
                                        // while the message shows, and any failure is ignored so
                                        // the message still appears.
                                        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                                        { 
                                            EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false); 
                                        }
                                    }
                                    catch
                                    { }
                                }
                                ShowMessage(message);
                            }
                            // Listeners are told about expiry whether or not a message was shown,
                            // and before any termination.
                            AppHost.HostRuntime.NotifyExpired();
                            if (settings.TerminateOnExpiry)
                            {
                                try
                                {
                                    // TerminateProcess on the current process ends it immediately
                                    // with exit code 1, skipping normal shutdown. A failure is
                                    // swallowed, so on platforms where the call fails, execution
                                    // simply returns from the tick.
                                    TerminateProcess(GetCurrentProcess(), 1);
                                }
                                catch
                                { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Minimal License returned to the licensing framework. It carries only the key string and
        /// the owning object, and Dispose has nothing to release.
        /// </summary>
        internal class ProviderLicense:License
        {
            private object owner;
            private string licenseKey;
            /// <summary>
            /// Context is a free slot that other code can set. Nothing in this class reads it.
            /// </summary>
            internal object Context;
            public ProviderLicense(object owner, string licenseKey)
            {
                this.owner = owner;
                this.licenseKey = licenseKey;
            }

            public override string LicenseKey => this.licenseKey;

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// RSA implementation on top of KeyComponent. Encryption and decryption are raw
        /// exponentiation with no padding of their own, and inputs must be exactly the key size in
        /// bytes.
        /// </summary>
        internal class RsaKey:RSA
        {

            private const int blockTypeSign = 0x01;
            private const int blockTypeEncrypt = 0x02;
            /// <summary>
            /// Fixed 18-byte table that VerifyHash compares against the bytes just before the
            /// 16-byte hash in a recovered signature block.
            /// </summary>
            internal static byte[] DigestInfoPrefix;
            /// <summary>
            /// Key size is kept in bytes, because every length check compares array lengths against
            /// it.
            /// </summary>
            internal int keySizeBytes;
            internal KeyComponent Modulus;
            internal KeyComponent Exponent;
            internal KeyComponent PrimeP;
            internal KeyComponent PrimeQ;
            internal KeyComponent ExponentP;
            internal KeyComponent ExponentQ;
            internal KeyComponent Coefficient;
            internal KeyComponent PrivateExponent;

            public RsaKey()
            {
                // Default size is 256 bytes, which KeySize reports as 2048 bits.
                this.keySizeBytes = 256;
            }
            public RsaKey(int keySizeBits)
            {
                // Integer division truncates: 1024 bits gives 128 bytes, and a size that is not a
                // multiple of 8 drops the leftover bits.
                this.keySizeBytes = keySizeBits/8;
            }
            public override void FromXmlString(string xml)
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(xml));
                reader.DtdProcessing = DtdProcessing.Prohibit;
                // Every component is cleared first, so a part missing from the new XML ends up
                // null rather than keeping a value from an earlier key.
                Modulus = Exponent = PrimeP = PrimeQ = ExponentP = ExponentQ = Coefficient = PrivateExponent = null;
                while (true)
                {   
                    // MoveToContent skips whitespace, comments and declarations, so only the cases
                    // below can be seen. None means the input is exhausted.
                    XmlNodeType nodeType = reader.MoveToContent();
                    switch(nodeType)
                    {
                        case System.Xml.XmlNodeType.None:
                            return;
                        case System.Xml.XmlNodeType.Element:
                            {
                                string elementName = reader.Name;
                                // Each call compares the element name, case-insensitively, with
                                // one resource string. On a match it reads the element's text as
                                // base64 into the given component, and the loop moves on.
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9882), ref Modulus) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9900), ref Exponent) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9920), ref PrimeP) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9926), ref PrimeQ) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9932), ref ExponentP) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9940), ref ExponentQ) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(9948), ref Coefficient) == true) { continue; }
                                if (TryReadComponent(reader, elementName, EmbeddedResources.CipherFactory.GetString(1768), ref PrivateExponent) == true) { continue; }
                                // An element that matches no component has its text consumed and
                                // is ignored.
                                reader.ReadString();
                                continue;
                            }
                        case System.Xml.XmlNodeType.EndElement:
                            reader.ReadEndElement();
                            continue;
                    }
                    // Any other node type at content level, such as text outside the expected
                    // elements, rejects the whole input.
                    throw new System.ArgumentException();
                }
            }

            public override void ImportParameters(System.Security.Cryptography.RSAParameters parameters)
            {
                // Modulus and exponent are always wrapped, so both must be present. Each private
                // part stays null when its parameter is null.
                this.Modulus = new KeyComponent(parameters.Modulus);
                this.Exponent = new KeyComponent(parameters.Exponent);
                this.PrimeP = parameters.P !=  null ? new KeyComponent(parameters.P) : null;
                this.PrimeQ = parameters.Q !=  null ? new KeyComponent(parameters.Q) : null;
                this.ExponentP = parameters.DP !=  null ? new KeyComponent(parameters.DP) : null;
                this.ExponentQ = parameters.DQ !=  null ? new KeyComponent(parameters.DQ) : null;
                this.Coefficient = parameters.InverseQ !=  null ? new KeyComponent(parameters.InverseQ) : null;
                this.PrivateExponent = parameters.D !=  null ? new KeyComponent(parameters.D) : null;

            }

            public override System.Security.Cryptography.RSAParameters ExportParameters(bool includePrivateParameters)
            {
                System.Security.Cryptography.RSAParameters parameters = new System.Security.Cryptography.RSAParameters();
                parameters.Modulus = this.Modulus.GetBytes();
                parameters.Exponent = this.Exponent.GetBytes();
                // Exporting private parameters calls GetBytes on every private part, so it only
                // works after a full private key was loaded. A public-only key fails here.
                if(includePrivateParameters == true)
                {
                    parameters.P = this.PrimeP.GetBytes();
                    parameters.Q = this.PrimeQ.GetBytes();
                    parameters.DP = this.ExponentP.GetBytes();
                    parameters.DQ = this.ExponentQ.GetBytes();
                    parameters.InverseQ = this.Coefficient.GetBytes();
                    parameters.D = this.PrivateExponent.GetBytes();
                }
                return parameters; 
            }

            public byte[] PublicEncrypt(byte[] data)
            {             
                // The input must be exactly the key length. Shorter data must be left-padded by
                // the caller, for example with PadLeft.
                if (data.Length !=  this.keySizeBytes)
                {  
                    throw new System.ArgumentException(EmbeddedResources.CipherFactory.GetString(9968)); 
                }
                if(this.Modulus is null)
                {  
                    throw new System.ArgumentException(EmbeddedResources.CipherFactory.GetString(10040)); 
                }
                KeyComponent input = new KeyComponent(data);
                // Values not smaller than the modulus are rejected, because the result mod n could
                // not map back to them.
                if (input >= this.Modulus)
                {   
                    throw new System.ArgumentException(EmbeddedResources.CipherFactory.GetString(10066)); 
                }
                byte[] result = ((input.ModPow(this.Exponent, this.Modulus)).GetBytes());
                // The numeric result can have leading zero bytes dropped, so it is padded back to
                // the key length. Callers such as VerifyHash rely on that fixed width.
                return this.PadLeft(result, this.keySizeBytes);
            }

            public byte[] PrivateDecrypt(byte[] data)
            {
                if (data.Length !=  this.keySizeBytes)
                {
                    throw new System.ArgumentException(EmbeddedResources.CipherFactory.GetString(9968));
                }
                if(this.PrivateExponent is null)
                {
                    throw new System.ArgumentException(EmbeddedResources.CipherFactory.GetString(10112));
                }
                KeyComponent input = new KeyComponent(data);
                if (input >= this.Modulus)
                {
                    throw new System.ArgumentException(EmbeddedResources.CipherFactory.GetString(10066));
                }
                // Uses the private exponent directly. The prime and CRT components are not used
                // here.
                byte[] result = ((input.ModPow(this.PrivateExponent, this.Modulus)).GetBytes());
                return this.PadLeft(result, this.keySizeBytes);
            }

            /// <summary>
            /// Checks a signature over a 16-byte hash. The signature is raised to the public
            /// exponent, and the block must be 00 01, then a run of FF bytes, then a 00 separator,
            /// then exactly 34 bytes: 18 to match DigestInfoPrefix followed by the 16 hash bytes.
            /// </summary>
            public bool VerifyHash(byte[] hash, byte[] signature)
            {
                if (signature.Length !=  this.keySizeBytes)
                { 
                    return false; 
                }
                byte[] block = this.PublicEncrypt(signature);
                if (block[0] !=  0x00 || block[1] !=  0x01) 
                { 
                    return false; 
                }
                // Scans the padding. Any byte other than FF or 00 breaks out and fails, and a
                // block with no separator also fails.
                for (int length = block.Length, i = 2; i < length - 1; i++)
                {
                    byte current = (byte)block[i];
                    if (current ==  (byte)0x00)
                    {
                        i++;
                        // Exactly 34 bytes must follow the separator. For a 256-byte key this puts
                        // the separator at index 221, so indices 2 to 220 (219 bytes) must all be
                        // FF.
                        if ((length - i) == 34)
                        {
                            if (block[i + 13] !=  0x05) 
                            {
                                return false; 
                            }
                            // The byte at offset 13 must be 0x05 and is then zeroed in place, so
                            // the prefix comparison sees 0x00 at that offset. The block is a fresh
                            // array from PublicEncrypt, so the change goes nowhere else.
                            block[i + 13] = 0x00;
                            if (MatchBytes(block, i, DigestInfoPrefix, 0, 18) == false) 
                            { 
                                return false; 
                            }
                            // Only the first 16 bytes of the hash are compared, so the hash must
                            // have at least 16 bytes.
                            return MatchBytes(block, i + 18, hash, 0, 16);
                        }
                        return false;
                    }
                    if (current !=  0xff) 
                    {
                        break; 
                    }
                }
                return false;
            }
            public bool VerifyData(byte[] data, byte[] signature)
            {
                // The signed content is hashed with CipherFactory.ComputeMd5 before checking, so a
                // signature only matches data whose hash of that kind fills the block's last 16
                // bytes.
                byte[] hash = EmbeddedResources.CipherFactory.ComputeMd5(data);
                return this.VerifyHash(hash, signature);
            }
            /// <summary>
            /// The RSA base-class overrides map straight to the raw operations above, with the same
            /// length and range rules.
            /// </summary>
            public override byte[] EncryptValue(byte[] data)
            {
                return this.PublicEncrypt(data);
            }

            public override byte[] DecryptValue(byte[] data)
            {
                return this.PrivateDecrypt(data);
            }

            public override string KeyExchangeAlgorithm
            {
                get
                {
                    return EmbeddedResources.CipherFactory.GetString(10154);
                }
            }
            public override string SignatureAlgorithm
            {
                get
                {
                    return EmbeddedResources.CipherFactory.GetString(10188);
                }
            }
            public override int KeySize
            {
                get
                {
                    return this.keySizeBytes * 8;
                }
                set
                {
                    // The key size comes only from the constructor. Assigning it always throws.
                    throw new ArgumentException();
                }
            }

            protected override void Dispose(bool disposing)
            {
                // Drops every key part. After this, all operations fail until a key is loaded
                // again.
                this.Modulus = Exponent = PrimeP = PrimeQ = ExponentP = ExponentQ = Coefficient = PrivateExponent = null;
            }

            /// <summary>
            /// No bounds checks are done, so both ranges must lie inside their arrays. VerifyHash
            /// ensures this by requiring exactly 34 bytes after the separator.
            /// </summary>
            private bool MatchBytes(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
            {
                for (int p = 0; p < count; p++)
                {
                    if (((byte)first[p + firstOffset]) != ((byte)second[p + secondOffset])) 
                    { 
                        return false; 
                    }
                }
                return true;
            }

            static RsaKey()
            {
                DigestInfoPrefix = new byte[]{ 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };
            }

            /// <summary>
            /// Returns the same array when it is already long enough; otherwise it returns a new
            /// array with the data right-aligned behind zeros. For example, 255 bytes with size 256
            /// gives one leading 0x00 followed by the data.
            /// </summary>
            internal byte[] PadLeft(byte[] data, int size)
            {
                int length = data.Length;
                if (length >= size)
                {
                    return data;
                }
                byte[] padded = new byte[size];
                int padding = size - length;  
                for (int i = 0; i < padding; i++)
                {
                    padded[i] = 0x00;
                }
                System.Array.Copy(data, 0, padded, padding, length);
                return padded;
            }

            private bool TryReadComponent(System.Xml.XmlReader reader, string elementName, string expectedName, ref KeyComponent component)
            {
                if (string.Compare(elementName, expectedName, true) !=  0) {  return false; }
                KeyComponent value = new KeyComponent(Convert.FromBase64String(reader.ReadString()));
                component = value;
                return true;
            }

        }
        internal partial class KeyComponent
        {
            /// <summary>
            /// Number of words in use. It can be smaller than digits.Length when the buffer was
            /// sized for a larger result.
            /// </summary>
            private uint wordCount;
            /// <summary>
            /// Magnitude words, least significant first: digits[0] holds the lowest 32 bits.
            /// </summary>
            private uint[] digits;

            /// <summary>
            /// Allocates zeroed words and counts them all as in use. The sign argument is not
            /// stored, and callers normalize after filling the buffer.
            /// </summary>
            public KeyComponent(Sign sign, uint length)
            {
                this.wordCount = 1;
                this.digits = new uint[length];
                this.wordCount = length;
            }

            public KeyComponent(KeyComponent other)
            {
                this.wordCount = 1;
                this.digits = ((uint[])other.digits.Clone());
                this.wordCount = other.wordCount;
            }
            /// <summary>
            /// Copies into a buffer of the given length, which must be at least other.wordCount or
            /// the copy loop runs past the end.
            /// </summary>
            public KeyComponent(KeyComponent other, uint length)
            {
                this.wordCount = 1;
                digits = new uint[length];
                for (uint i = 0; i < other.wordCount; i++)
                {
                    this.digits[i] = other.digits[i];
                }
                this.wordCount = other.wordCount;
            }
            /// <summary>
            /// Reads big-endian bytes into little-endian words. For the five bytes 01 02 03 04 05,
            /// wordCount is 2, digits[0] becomes 0x02030405 from the last four bytes, and the
            /// leftover leading byte fills digits[1] as 0x01.
            /// </summary>
            public KeyComponent(byte[] data)
            {
                this.wordCount = 1;
                this.wordCount = (uint)(data.Length >> 2);
                int tail = (data.Length & 0x03);
                if (tail !=  0) 
                {
                    this.wordCount++; 
                }
                this.digits = new uint[this.wordCount];
                int index = data.Length - 1;
                int word = 0;
                while (index >= 3)
                {
                    this.digits[word] = ((uint)(data[index - 3]) << 24) | ((uint)(data[index - 2]) << 16) | ((uint)(data[index - 1]) << 8) | ((uint)(data[index]));
                    index -= 4;
                    word++;
                }
                switch(tail)
                {
                    case 0x01:
                        this.digits[this.wordCount - 1] = ((uint)(data[0]));
                        break;
                    case 0x02:
                         this.digits[this.wordCount - 1] = ((uint)(data[0]) << 8) | ((uint)(data[1]));
                         break;
                    case 0x03:
                         this.digits[this.wordCount - 1] = ((uint)(data[0]) << 16) | ((uint)(data[1]) << 8) | ((uint)(data[2]));
                        break;
                }
                this.Normalize();
            }
            public KeyComponent(uint value)
            {
                this.wordCount = 1;
                this.digits = new uint[] { value };
            }
            public KeyComponent(ulong value)
            {
                this.wordCount = 1;
                // The low half goes in word 0 and the high half in word 1, and then Normalize runs
                // on the two-word value.
                this.digits = new uint[] { (uint) value, (uint)(value >> 32) };
                this.wordCount = 2;
                this.Normalize();
            }
            public static implicit operator KeyComponent(uint value)
            {
                return (new KeyComponent(value));
            }

            public static implicit operator KeyComponent(int value)
            {
                // KeyComponent holds only magnitudes, so negative ints are rejected rather than
                // wrapped.
                if (value < 0) 
                { 
                    throw new ArgumentOutOfRangeException(EmbeddedResources.CipherFactory.GetString(10276)); 
                }
                return (new KeyComponent((uint)value));
            }

            public static implicit operator KeyComponent(ulong value)
            {
                return (new KeyComponent(value));
            }

            public static KeyComponent operator +(KeyComponent left, KeyComponent right)
            {
                // A zero operand returns a copy of the other, so the result never shares its
                // digits with an input.
                if(left == 0u)
                {
                    return new KeyComponent(right);
                }
                if(right == 0u)
                {
                    return new KeyComponent(left);
                }
                return (KeyComponent.BigNumberMath.Add(left, right));
            }

            public static KeyComponent operator -(KeyComponent left, KeyComponent right)
            {
                 if(right == 0u)
                 {
                    return new KeyComponent(left);
                 }
                // Only non-negative results are allowed: zero minus a nonzero value, or a smaller
                // value minus a larger one, throws ArithmeticException. Equal operands give 0.
                if (left == 0u) 
                { 
                    throw new System.ArithmeticException(); 
                }
                switch(KeyComponent.BigNumberMath.Compare(left, right))
                {
                    case KeyComponent.Sign.Zero:
                        return ((KeyComponent)0);
                    case KeyComponent.Sign.Positive:
                        return (KeyComponent.BigNumberMath.Subtract(left, right));
                    case KeyComponent.Sign.Negative:
                        throw new System.ArithmeticException();
                    default:
                        throw new System.Exception();
                }
            }
            public static int operator %(KeyComponent left, int right)
            {
                // For a negative divisor, the remainder is computed with its magnitude and then
                // negated. For example, a value with remainder 3 mod 7 gives -3 for % -7.
                if(right > 0)
                {
                    return (int)KeyComponent.BigNumberMath.Remainder(left, (uint)right);
                }
                return -(int)KeyComponent.BigNumberMath.Remainder(left, (uint)(-right));
            }

             public static uint operator %(KeyComponent left, uint right)
             {
                return KeyComponent.BigNumberMath.Remainder(left, right);
             }

             public static KeyComponent operator %(KeyComponent left, KeyComponent right)
             {
                // DivRem returns quotient at index 0 and remainder at index 1. The / operator
                // below takes the other element.
                return KeyComponent.BigNumberMath.DivRem(left, right)[1];
             }

            public static KeyComponent operator /(KeyComponent left, int right)
            {
                // Only positive int divisors are accepted. Zero or negative throws
                // ArithmeticException.
                if(right > 0)
                {
                   return KeyComponent.BigNumberMath.Divide(left, (uint)right);
                }
                throw new System.ArithmeticException();
            }
            public static KeyComponent operator /(KeyComponent left, KeyComponent right)
            {
                 return KeyComponent.BigNumberMath.DivRem(left, right)[0];
            }
            public static KeyComponent operator *(KeyComponent left, KeyComponent right)
            {
                if(left == 0u || right == 0u)
                {
                    return ((KeyComponent)0);
                }
                if (left.digits.Length < left.wordCount) 
                { 
                    throw new System.IndexOutOfRangeException(EmbeddedResources.CipherFactory.GetString(10290)); 
                }
                if (right.digits.Length < right.wordCount) 
                { 
                    throw new System.IndexOutOfRangeException(EmbeddedResources.CipherFactory.GetString(10326)); 
                }
                // A product of a-word and b-word values always fits in a+b words; for example, 2
                // words times 3 words needs at most 5. Normalize then trims the count to what is
                // actually used.
                KeyComponent product = new KeyComponent(KeyComponent.Sign.Positive, left.wordCount + right.wordCount);
                KeyComponent.BigNumberMath.Multiply(left.digits, 0, left.wordCount, right.digits, 0, right.wordCount, product.digits, 0);
                product.Normalize();
                return product;
            }
        }
    }
}
