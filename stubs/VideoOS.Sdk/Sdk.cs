// Stand-in for the video system's client SDK helpers (outside code): Crypto encrypts the
// passwords of the settings file with AES keyed by its key string; Win32SDK.SendMessage gives the
// Edit menu's messages their standard effect on the text box behind the handle, since Mono's
// user32 SendMessage does nothing.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace VideoOS.SDK
{
    public class Crypto
    {
        /// <summary>
        /// Base64 of a random IV followed by the AES-CBC cipher text; the AES key is the SHA-256
        /// of the key string.
        /// </summary>
        public string Encrypt(string text, string key)
        {
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// The settings file holds an empty password as empty text, which decrypts to itself.
        /// </summary>
        public string Decrypt(string text, string key)
        {
            if (text == "")
                return "";
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }

    public static class Win32SDK
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_CUT = 0x0300;
        private const int WM_COPY = 0x0301;
        private const int WM_PASTE = 0x0302;
        private const int VK_DELETE = 0x2E;

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            TextBoxBase textBox = Control.FromHandle(hWnd) as TextBoxBase;
            if (textBox == null)
                return IntPtr.Zero;
            switch (msg)
            {
                case WM_CUT:
                    textBox.Cut();
                    break;
                case WM_COPY:
                    textBox.Copy();
                    break;
                case WM_PASTE:
                    textBox.Paste();
                    break;
                case WM_KEYDOWN:
                    // Delete removes the selection, or else the character after the caret.
                    if (wParam.ToInt32() == VK_DELETE && !textBox.ReadOnly)
                    {
                        if (textBox.SelectionLength == 0 && textBox.SelectionStart < textBox.TextLength)
                            textBox.SelectionLength = 1;
                        textBox.SelectedText = "";
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return SendMessage(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
