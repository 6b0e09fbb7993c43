// NTLM for the synchronization server replacement (stands in for the Windows authentication of the real server):
// answers a negotiate message with a challenge and checks the client's response (NTLM, NTLM2 session or NTLMv2)
// against the password the server knows for that user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace SyncServer
{
    internal class Ntlm
    {
        private const string Domain = "CYVETOR";
        private readonly IDictionary<string, string> _users;
        private readonly Dictionary<string, byte[]> _challenges = new Dictionary<string, byte[]>();
        private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        public Ntlm(IDictionary<string, string> users)
        {
            _users = users;
        }

        /// <summary>Returns the user, or null with the next challenge (if any) set on the response.</summary>
        public string Authenticate(string connection, string authorization, HttpListenerResponse response)
        {
            if (authorization == null || !authorization.StartsWith("NTLM ", StringComparison.OrdinalIgnoreCase)) return null;

            var message = Convert.FromBase64String(authorization.Substring(5).Trim());
            if (message.Length < 12 || Encoding.ASCII.GetString(message, 0, 7) != "NTLMSSP") return null;

            if (message[8] == 1)
            {
                var challenge = new byte[8];
                _random.GetBytes(challenge);
                _challenges[connection] = challenge;
                response.AddHeader("WWW-Authenticate", "NTLM " + Convert.ToBase64String(CreateChallengeMessage(challenge)));
                return null;
            }

            byte[] serverChallenge;
            if (message[8] != 3 || !_challenges.TryGetValue(connection, out serverChallenge)) return null;
            _challenges.Remove(connection);

            var flags = BitConverter.ToUInt32(message, 60);
            var unicode = (flags & 1) != 0;
            var lm = Buffer(message, 12);
            var nt = Buffer(message, 20);
            var domain = Text(Buffer(message, 28), unicode);
            var user = Text(Buffer(message, 36), unicode);

            string password;
            if (!_users.TryGetValue(user, out password)) return null;
            var ntHash = Md4(Encoding.Unicode.GetBytes(password));

            if (nt.Length > 24)
            {
                var key = new HMACMD5(ntHash).ComputeHash(Encoding.Unicode.GetBytes(user.ToUpperInvariant() + domain));
                var proof = new HMACMD5(key).ComputeHash(serverChallenge.Concat(nt.Skip(16)).ToArray());
                return proof.SequenceEqual(nt.Take(16)) ? user : null;
            }

            if (nt.Length != 24) return null;
            if (Desl(ntHash, serverChallenge).SequenceEqual(nt)) return user;

            // NTLM2 session response: the client's nonce is the first half of the LM field.
            var sessionHash = MD5.Create().ComputeHash(serverChallenge.Concat(lm.Take(8)).ToArray()).Take(8).ToArray();
            return lm.Length == 24 && Desl(ntHash, sessionHash).SequenceEqual(nt) ? user : null;
        }

        private static byte[] CreateChallengeMessage(byte[] challenge)
        {
            var target = Encoding.Unicode.GetBytes(Domain);
            var info = new List<byte>();
            info.AddRange(BitConverter.GetBytes((ushort) 2));
            info.AddRange(BitConverter.GetBytes((ushort) target.Length));
            info.AddRange(target);
            info.AddRange(new byte[4]);

            var message = new List<byte>(Encoding.ASCII.GetBytes("NTLMSSP\0"));
            message.AddRange(BitConverter.GetBytes(2));
            message.AddRange(SecurityBuffer(target.Length, 48));
            // Unicode, request target, NTLM, NTLM2 session key, domain target, target info.
            message.AddRange(BitConverter.GetBytes(0x00890205u));
            message.AddRange(challenge);
            message.AddRange(new byte[8]);
            message.AddRange(SecurityBuffer(info.Count, 48 + target.Length));
            message.AddRange(target);
            message.AddRange(info);
            return message.ToArray();
        }

        private static IEnumerable<byte> SecurityBuffer(int length, int offset) =>
            BitConverter.GetBytes((ushort) length).Concat(BitConverter.GetBytes((ushort) length)).Concat(BitConverter.GetBytes(offset));

        private static byte[] Buffer(byte[] message, int at)
        {
            int length = BitConverter.ToUInt16(message, at), offset = BitConverter.ToInt32(message, at + 4);
            return message.Skip(offset).Take(length).ToArray();
        }

        private static string Text(byte[] bytes, bool unicode) => (unicode ? Encoding.Unicode : Encoding.ASCII).GetString(bytes);

        /// <summary>The 16-byte hash, padded to 21, as three DES keys each encrypting the 8 bytes.</summary>
        private static byte[] Desl(byte[] hash, byte[] data)
        {
            var key21 = hash.Concat(new byte[5]).ToArray();
            var result = new List<byte>();
            for (var i = 0; i < 3; i++)
            {
                using (var des = DES.Create())
                {
                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.None;
                    des.Key = DesKey(key21, i * 7);
                    result.AddRange(des.CreateEncryptor().TransformFinalBlock(data, 0, 8));
                }
            }
            return result.ToArray();
        }

        private static byte[] DesKey(byte[] k, int o) => new[]
        {
            k[o], (byte) (k[o] << 7 | k[o + 1] >> 1), (byte) (k[o + 1] << 6 | k[o + 2] >> 2), (byte) (k[o + 2] << 5 | k[o + 3] >> 3),
            (byte) (k[o + 3] << 4 | k[o + 4] >> 4), (byte) (k[o + 4] << 3 | k[o + 5] >> 5), (byte) (k[o + 5] << 2 | k[o + 6] >> 6), (byte) (k[o + 6] << 1)
        }.Select(b => (byte) (b & 0xFE)).ToArray();

        private static byte[] Md4(byte[] input)
        {
            var length = input.Length;
            var padded = input.Concat(new byte[] {0x80}).Concat(new byte[(55 - length % 64 + 64) % 64]).Concat(BitConverter.GetBytes((long) length * 8)).ToArray();
            uint a = 0x67452301, b = 0xefcdab89, c = 0x98badcfe, d = 0x10325476;
            Func<uint, int, uint> rotate = (x, s) => x << s | x >> (32 - s);
            for (var block = 0; block < padded.Length; block += 64)
            {
                var x = Enumerable.Range(0, 16).Select(i => BitConverter.ToUInt32(padded, block + i * 4)).ToArray();
                uint aa = a, bb = b, cc = c, dd = d;
                int[] s1 = {3, 7, 11, 19}, s2 = {3, 5, 9, 13}, s3 = {3, 9, 11, 15};
                int[] order3 = {0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15};
                for (var i = 0; i < 16; i++)
                {
                    var t = rotate(a + ((b & c) | (~b & d)) + x[i], s1[i % 4]);
                    a = d; d = c; c = b; b = t;
                }
                for (var i = 0; i < 16; i++)
                {
                    var t = rotate(a + ((b & c) | (b & d) | (c & d)) + x[i % 4 * 4 + i / 4] + 0x5a827999, s2[i % 4]);
                    a = d; d = c; c = b; b = t;
                }
                for (var i = 0; i < 16; i++)
                {
                    var t = rotate(a + (b ^ c ^ d) + x[order3[i]] + 0x6ed9eba1, s3[i % 4]);
                    a = d; d = c; c = b; b = t;
                }
                a += aa; b += bb; c += cc; d += dd;
            }
            return new[] {a, b, c, d}.SelectMany(BitConverter.GetBytes).ToArray();
        }
    }
}
