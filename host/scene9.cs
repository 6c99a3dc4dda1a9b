// Scene 9: scan. The webcam probe writes into its debug text; the QR code object shows its texture.
using UnityEngine;

static partial class scenes
{
    static void scan()
    {
        GameObject c = ui.canvas("Canvas scan").gameObject;
        ui.text(c, "title", "Scan");
        c.AddComponent<requestwebcamaccess>().debug3 = ui.text(c, "debug3");
        ui.image(c, "rotatedevice").gameObject.AddComponent<pleaserotate>();
        GameObject qr = ui.obj("qrcode");
        qr.AddComponent<MeshRenderer>();
        qr.AddComponent<EasyQRCode>();
    }
}
