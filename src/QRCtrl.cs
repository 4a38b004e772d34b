using System;
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.Common;

/// <summary>
/// Owns the device camera: the back camera scans QR codes inside qrView, the front camera runs
/// behind the ace photo. Only one camera plays at a time.
/// </summary>
public class QRCtrl : MonoBehaviour
{
    public static QRCtrl instance;

    public GameObject qrView;

    private Action<string> callBack;
    private WebCamTexture cam;
    private bool scanning;
    private byte[] rgba;
    private BarcodeReaderGeneric reader;

    void Awake()
    {
        instance = this;
        reader = new BarcodeReaderGeneric();
        reader.Options = new DecodingOptions { PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } };
    }

    public void SetCallBack(Action<string> cb)
    {
        callBack = cb;
    }

    public void OnStartCam()
    {
        qrView.SetActive(true);
        PlayCamera(false);
        scanning = true;
    }

    public void OnStartFaceCam()
    {
        PlayCamera(true);
        scanning = false;
    }

    public void OnClose()
    {
        scanning = false;
        if (cam != null)
        {
            cam.Stop();
            cam = null;
        }
        qrView.SetActive(false);
    }

    /// <summary>
    /// Prefers the camera facing the asked way, and falls back to the first one.
    /// </summary>
    void PlayCamera(bool front)
    {
        if (cam != null)
        {
            cam.Stop();
            cam = null;
        }
        WebCamDevice[] devices = WebCamTexture.devices;
        if (devices == null || devices.Length == 0)
        {
            Debug.Log("QRCtrl: no camera");
            return;
        }
        string deviceName = devices[0].name;
        foreach (WebCamDevice device in devices)
        {
            if (device.isFrontFacing == front)
            {
                deviceName = device.name;
                break;
            }
        }
        cam = new WebCamTexture(deviceName);
        cam.Play();
    }

    void Update()
    {
        // A camera reports a tiny size until its first real frame arrives.
        if (!scanning || cam == null || !cam.isPlaying || cam.width <= 16 || cam.height <= 16)
        {
            return;
        }
        Color32[] pixels = cam.GetPixels32();
        if (rgba == null || rgba.Length != pixels.Length * 4)
        {
            rgba = new byte[pixels.Length * 4];
        }
        for (int i = 0; i < pixels.Length; i++)
        {
            rgba[i * 4] = pixels[i].r;
            rgba[i * 4 + 1] = pixels[i].g;
            rgba[i * 4 + 2] = pixels[i].b;
            rgba[i * 4 + 3] = pixels[i].a;
        }
        Result result = reader.Decode(new RGBLuminanceSource(rgba, cam.width, cam.height, RGBLuminanceSource.BitmapFormat.RGBA32));
        if (result == null)
        {
            return;
        }
        Debug.Log("QR=" + result.Text);
        OnClose();
        if (callBack != null)
        {
            callBack(result.Text);
        }
    }
}
