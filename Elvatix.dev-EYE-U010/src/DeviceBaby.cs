/*
 * Drives a USB contactless card reader through a native library to keep a card id in sector 15 of
 * M1 S50 cards. Every block access runs request, anticollision, select, key authentication, then
 * read or write and halt, and turns each failed step into a VipDeviceException carrying a step
 * code (2 to 7). The reader handle in innerdevid is shared state: dev_id checks it and reopens it
 * when needed, and resetDevice closes it. Write first swaps the sector trailer's keys for the
 * schema keys, then writes the encoded id; Read tries the default key before schemaKeyA. Invoke
 * exposes the private operations by name.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace Elvatix
{
    public class DeviceBaby : VipDevice
    {
        /// <summary>
        /// Byte-sized mode passed to rf_card, rf_request and rf_authentication_key; every call here
        /// uses ALL.
        /// </summary>
        enum RequestMode : byte
        {
            IDLE,
            ALL,
            SPECIFIED,
        }

        /// <summary>
        /// Type reported by rf_request; readBlock and writeBlock accept only M1_S50 and fail with
        /// code 2 otherwise.
        /// </summary>
        enum CardType : short
        {
            UNKNOWN = 0x00,
            M1_S50 = 0x04,
            M1_S70 = 0x02,
            ML = 0x10,
        }

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_usb_cy_init")]
        static extern int rf_openusb();

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_usb_cy_exit")]
        static extern short rf_closeusb(int devid);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_get_status")]
        static extern short rf_get_status(int devid, byte[] buffer);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_srd_snr")]
        static extern short rf_srd_snr(int devid, int len, byte[] buffer);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_beep")]
        static extern short rf_beep(int devid, int xsec);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_card")]
        static extern short rf_card(int devid, RequestMode mode, out int sn);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_request")]
        static extern short rf_request(int devid, RequestMode mode, out CardType type);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_anticoll")]
        static extern short rf_anticoll(int devid, byte bc, out int sn);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_select")]
        static extern short rf_select(int devid, int sn, out byte size);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_authentication_key")]
        static extern short rf_authentication_key(int devid, RequestMode mode, byte addr, byte[] key);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_read")]
        static extern short rf_read(int devid, byte addr, byte[] data);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_write")]
        static extern short rf_write(int devid, byte addr, byte[] data);

        [DllImport("mwcyurf32.dll", EntryPoint = "rf_halt")]
        static extern short rf_halt(int devid);

        /// <summary>
        /// Serves both as the highest sector index the block methods accept and as the sector that
        /// holds the card id.
        /// </summary>
        const int sec_num = 15;
        const int block_num = 0;
        /// <summary>
        /// Key used for cards whose sector 15 has not yet been given the schema keys.
        /// </summary>
        byte[] defaultKey = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
        byte[] schemaKeyA;
        byte[] schemaKeyB;

        int innerdevid = 0;
        /// <summary>
        /// Reuses the open handle only while a 16-byte serial read on it succeeds; otherwise it
        /// closes any stale handle, reopens the reader and fails with code 1 if the new handle is
        /// not positive. Each access costs a serial read, so the block methods copy it once into a
        /// local.
        /// </summary>
        int dev_id
        {
            get
            {
                int code = 0;
                if (innerdevid <= 0 || (code = rf_srd_snr(innerdevid, 16, new byte[16])) != 0)
                {
                    if (innerdevid > 0) rf_closeusb(innerdevid);
                    innerdevid = rf_openusb();
                    Debug.Print("rf_openusb: {0}", innerdevid);
                    VipDeviceException.Check(innerdevid > 0, 1, code, "无法连接读写器。");
                }
                return innerdevid;
            }
        }

        /// <summary>read device model</summary>
        object getDeviceModel()
        {
            var model = new byte[20];
            var rc = rf_get_status(dev_id, model);
            Debug.Print("rf_get_status: {0}, {1}", rc, BitConverter.ToString(model));
            return Encoding.Default.GetString(model);
        }

        /// <summary>read or check device status</summary>
        object getDeviceStatus()
        {
            if (innerdevid <= 0)
            {
                Debug.Print("rf_openusb<check>: ...");
                innerdevid = rf_openusb();
                Debug.Print("rf_openusb<check>: {0}", innerdevid);
                if (innerdevid <= 0)
                    return "\nDEV\n" + innerdevid;
            }

            int sn = 0;
            var rc = rf_card(innerdevid, RequestMode.ALL, out sn);
            if (rc == 0)
                return "+\n" + sn + "\n";

            return "\nWAIT\n" + rc;
        }

        /// <summary>
        /// Setting the handle to zero makes the next dev_id access reopen the reader.
        /// </summary>
        void resetDevice()
        {
            if (innerdevid > 0)
            {
                rf_closeusb(innerdevid);
            }
            Debug.Print("rf_closeusb: {0}", innerdevid);
            innerdevid = 0;
        }

        /// <summary>
        /// Puts sector 15 back on the default keys and zeroes its three data blocks.
        /// </summary>
        void eraseSector15()
        {
            var zhash = new byte[16];
            try
            {
                // The trailer is rewritten first so that the data blocks below can be
                // authenticated with defaultKey; an authentication failure (code 5) is ignored
                // because the trailer may already hold the default key.
                this.writeBlock(sec_num, 3, this.schemaKeyA, this.getDefaultCtrlBlock());
            }
            catch (VipDeviceException ex)
            {
                if (ex.VipCode != 5) throw;
            }
            for (int i = 0; i < 3; i++)
            {
                this.writeBlock(sec_num, i, this.defaultKey, zhash);
            }
        }

        byte[] readBlock(int secnum, int blocknum, byte[] keya)
        {
            if (secnum < 0 || secnum > sec_num || blocknum < 0 || blocknum > 3)
                throw new ArgumentOutOfRangeException();

            int devid = dev_id;
            // Absolute block number on the card, e.g. sector 15 block 0 gives 60 and sector 15
            // block 3 gives 63.
            byte addr = (byte)(secnum * 4 + blocknum);
            CardType type = CardType.UNKNOWN;
            var rc = rf_request(devid, RequestMode.ALL, out type);
            Debug.Print("rf_request: {0}, {1}", rc, type);
            // A failed check throws with the given code; code 5 from authentication is the one
            // Read and eraseSector15 catch.
            VipDeviceException.Check(rc == 0 && type == CardType.M1_S50, 2, rc, "无效卡片。");

            int sn = 0;
            rc = rf_anticoll(devid, 0, out sn);
            Debug.Print("rf_anticoll: {0}, {1:x8}", rc, sn);
            VipDeviceException.Check(rc == 0, 3, rc, "获取卡片序列号失败。");

            byte size = 0;
            rc = rf_select(devid, sn, out size);
            Debug.Print("rf_select: {0}, {1}", rc, size);
            VipDeviceException.Check(rc == 0, 4, rc, "选卡失败。");

            rc = rf_authentication_key(devid, RequestMode.ALL, addr, keya);
            Debug.Print("rf_authentication_key: {0}", rc);
            VipDeviceException.Check(rc == 0, 5, rc, "密码认证失败。");

            var data = new byte[16];
            rc = rf_read(devid, addr, data);
            Debug.Print("rf_read: {0}", rc);
            VipDeviceException.Check(rc == 0, 6, rc, "读取数据失败。");

            rc = rf_halt(devid);
            Debug.Print("rf_halt: {0}", rc);
            return data;
        }

        /// <summary>
        /// Same card sequence as readBlock, ending in rf_write; data of up to 16 bytes is accepted.
        /// </summary>
        void writeBlock(int secnum, int blocknum, byte[] keya, byte[] data)
        {
            if (secnum < 0 || secnum > sec_num || blocknum < 0 || blocknum > 3)
                throw new ArgumentOutOfRangeException();
            if (data.Length > 16)
                throw new ArgumentOutOfRangeException();

            int devid = dev_id;
            byte addr = (byte)(secnum * 4 + blocknum);
            CardType type = CardType.UNKNOWN;
            var rc = rf_request(devid, RequestMode.ALL, out type);
            Debug.Print("rf_request: {0}, {1}", rc, type);
            VipDeviceException.Check(rc == 0 && type == CardType.M1_S50, 2, rc, "无效卡片。");

            int sn = 0;
            rc = rf_anticoll(devid, 0, out sn);
            Debug.Print("rf_anticoll: {0}, {1:x8}", rc, sn);
            VipDeviceException.Check(rc == 0, 3, rc, "获取卡片序列号失败。");

            byte size = 0;
            rc = rf_select(devid, sn, out size);
            Debug.Print("rf_select: {0}, {1}", rc, size);
            VipDeviceException.Check(rc == 0, 4, rc, "选卡失败。");

            rc = rf_authentication_key(devid, RequestMode.ALL, addr, keya);
            Debug.Print("rf_authentication_key: {0}", rc);
            VipDeviceException.Check(rc == 0, 5, rc, "密码认证失败。");

            byte[] zdata = null;
            // Shorter data is zero-padded to the 16-byte block size, e.g. 6 bytes are followed by
            // 10 zero bytes.
            if (data.Length < 16)
            {
                zdata = new byte[16];
                data.CopyTo(zdata, 0);
            }
            else
            {
                zdata = data;
            }

            rc = rf_write(devid, addr, zdata);
            Debug.Print("rf_write: {0}", rc);
            VipDeviceException.Check(rc == 0, 7, rc, "写入数据失败。");

            rc = rf_halt(devid);
            Debug.Print("rf_halt: {0}", rc);
        }

        /// <summary>
        /// Builds a sector trailer: KeyA in bytes 0 to 5, access bytes in 6 to 9, KeyB in 10 to 15.
        /// </summary>
        byte[] getDefaultCtrlBlock()
        {
            var zblock = new byte[16];

            //KeyA
            defaultKey.CopyTo(zblock, 0);

            //控制位
            zblock[6] = 0xff;
            zblock[7] = 0x07;
            zblock[8] = 0x80;
            zblock[9] = 0x69; //一个字节用于用户数据读写
            defaultKey.CopyTo(zblock, 10);  //KeyB

            return zblock;
        }

        /// <summary>
        /// Same access bytes as getDefaultCtrlBlock, but with the schema keys in place of the
        /// default key.
        /// </summary>
        byte[] getVipCtrlBlock()
        {
            var zblock = new byte[16];

            //KeyA
            schemaKeyA.CopyTo(zblock, 0);

            //控制位
            zblock[6] = 0xff;
            zblock[7] = 0x07;
            zblock[8] = 0x80;
            zblock[9] = 0x69;
            schemaKeyB.CopyTo(zblock, 10);  //KeyB

            return zblock;
        }

        public DeviceBaby()
        {
            this.schemaKeyA = ElvatixSchema.GetM1S5SchemaKeyA();
            this.schemaKeyB = ElvatixSchema.GetM1S5SchemaKeyB();
        }

        /// <summary>
        /// Releases the reader handle when the object is collected.
        /// </summary>
        ~DeviceBaby()
        {
            this.resetDevice();
        }

        public override void Beep(bool okay)
        {
            CheckHashValue();

            var devid = dev_id;
            // One beep means success; when okay is false a second beep follows after 100 ms.
            DeviceBaby.rf_beep(devid, 5);
            if (!okay && devid > 0)
            {
                Thread.Sleep(100);
                DeviceBaby.rf_beep(devid, 5);
            }
        }
        public override VipDeviceStatus Read(out string card_id)
        {
            CheckHashValue();

            card_id = null;
            byte[] zblock = null;
            try
            {
                // A card still on the default key is read with defaultKey; on an authentication
                // failure the schema key is tried next.
                zblock = this.readBlock(DeviceBaby.sec_num, DeviceBaby.block_num, this.defaultKey);
            }
            catch (VipDeviceException ex)
            {
                if (ex.VipCode == 5)
                {
                    try
                    {
                        zblock = this.readBlock(DeviceBaby.sec_num, DeviceBaby.block_num, this.schemaKeyA);
                    }
                    catch (VipDeviceException ex2)
                    {
                        // Failing with both keys is reported as WriteProtected; other step codes
                        // are cast directly to VipDeviceStatus.
                        return (ex2.VipCode == 5) ? VipDeviceStatus.WriteProtected : (VipDeviceStatus)ex2.VipCode;
                    }
                }
                else
                {
                    return (VipDeviceStatus)ex.VipCode;
                }
            }

            card_id = ElvatixSchema.DecodeM1S5Block(zblock);
            // An empty decode result is treated as a card that does not carry a valid id.
            if (card_id == string.Empty) return VipDeviceStatus.IllegalCard;
            return VipDeviceStatus.Okay;
        }
        public override VipDeviceStatus Write(string card_id)
        {
            CheckHashValue();

            byte[] block = ElvatixSchema.EncodeM1S5Block(card_id);
            // Authenticates with defaultKey, so a card whose trailer already holds the schema keys
            // fails here with code 5 and the exception propagates to the caller.
            this.writeBlock(DeviceBaby.sec_num, 3, this.defaultKey, this.getVipCtrlBlock());

            // After the trailer write the sector's KeyA is schemaKeyA, so the id block must be
            // authenticated with it.
            this.writeBlock(DeviceBaby.sec_num, DeviceBaby.block_num, this.schemaKeyA, block);

            return VipDeviceStatus.Okay;
        }
        public override object Invoke(string method, params object[] args)
        {
            CheckHashValue();

            // Method names are matched case-insensitively.
            switch (method.ToUpper())
            {
                case "GETDEVICEMODEL":
                    return this.getDeviceModel();
                case "GETDEVICESTATUS":
                    return this.getDeviceStatus();
                case "RESETDEVICE":
                    this.resetDevice();
                    return null;
                case "ERASESECTOR15":
                    this.eraseSector15();
                    return null;
                case "READBLOCK":
                    // Arguments must be a boxed int sector, a boxed int block and a byte[] key;
                    // any other numeric type fails at the unboxing cast.
                    return this.readBlock((int)args[0], (int)args[1], args[2] as byte[]);
                case "WRITEBLOCK":
                    // Same arguments as READBLOCK followed by the data bytes to write.
                    this.writeBlock((int)args[0], (int)args[1], args[2] as byte[], args[3] as byte[]);
                    return null;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
