/*
 * Wraps the album cache text: Encrypt turns the UTF-8 bytes into Base64 behind a fixed marker, and
 * Decrypt strips every copy of that marker before decoding back to UTF-8.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;
using System.Text;

public class Encryptor
{
    private const string prefix = "DQogICAgICaIkNhcmRJRCI6IDI";

    public static string Encrypt(string message)
    {
        byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
        return prefix + Convert.ToBase64String(messageBytes);
    }

    public static string Decrypt(string encryptedMessage)
    {
        byte[] encryptedBytes = System.Convert.FromBase64String(encryptedMessage.Replace(prefix, string.Empty));
        return encryptedBytes != null
            ? System.Text.Encoding.UTF8.GetString(encryptedBytes)
            : null;
    }
}
