using UnityEngine;
using System.Security.Cryptography;
using System;
using System.Text;

public class Encryptor
{
    private const string veryLongFileName_Not__Retrieving = "DQogICAgICaIkNhcmRJRCI6IDI";

    public static string Encrypt(string message)
    {
        byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
        return veryLongFileName_Not__Retrieving + Convert.ToBase64String(messageBytes);
    }

    public static string Decrypt(string encryptedMessage)
    {
        byte[] encryptedBytes = System.Convert.FromBase64String(encryptedMessage.Replace(veryLongFileName_Not__Retrieving, string.Empty));
        return encryptedBytes != null
            ? System.Text.Encoding.UTF8.GetString(encryptedBytes)
            : null;
    }
}
