using System;
using System.Linq;
using System.Text;

using Microsoft.Exchange.WebServices.Data;
using System.Runtime.InteropServices;

using SharedCS;

//https://msdn.microsoft.com/en-us/library/office/dn600512(v=exchg.150).aspx#Anchor_1
//The following information in the MAPI property tag must be persisted:

//NXOptVersion
//Time email modified by NXOpt – UTC for audit purpose.
//Hidden content found flag - Binary True/False
namespace BellaLix
{
    /// <summary>
    /// Tag data written to each processed item; the inner struct is passed by value to the native
    /// codec, so its field order and Pack = 2 layout must match what that library expects.
    /// </summary>
    public class ItemExtProperty
    {
        /// <summary>
        /// Changing, adding or reordering fields breaks encoding and makes existing tags on items
        /// undecodable.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct InternalItemExtProperty
        {
            int _ProductCode;
            VersionData _OptimizerVersion;
            Int64 _LastOpt;
            bool _bHiddenContentRemoved;

            public int ProductCode
            {
                get { return _ProductCode; }
                set { _ProductCode = value; }
            }
            public VersionData Version
            {
                get { return _OptimizerVersion; }
                set { _OptimizerVersion = value; }
            }
            public Int64 LastModifiedByOptimiser
            {
                get { return _LastOpt; }
                set { _LastOpt = value; }
            }
            public bool HiddenContent
            {
                get { return _bHiddenContentRemoved; }
                set { _bHiddenContentRemoved = value; }
            }
        }

        InternalItemExtProperty _data;
        public InternalItemExtProperty PersistentTagData
        {
            get { return _data; }
        }

        public int ProductCode
        {
            get { return _data.ProductCode; }
        }

        public VersionData Version
        {
            get { return _data.Version; }
        }

        public Int64 LastModifiedByOptimiser
        {
            get { return _data.LastModifiedByOptimiser; }
        }

        public bool HiddenContentRemoved
        {
            get { return _data.HiddenContent; }
        }

        public ItemExtProperty(VersionData version, Int64 lastOptimized, bool bHiddenContent)
        {
            // Product code is fixed at 5 for every tag this class creates, including ones rebuilt
            // from decoded data.
            _data.ProductCode = 5;
            _data.Version = version;
            _data.LastModifiedByOptimiser = lastOptimized;
            _data.HiddenContent = bHiddenContent;
        }

        public struct VersionData
        {
            int _major;
            int _minor;
            int _tiny;
            
            public int Major
            { get { return _major; } set { _major = value; } }
            public int Minor
            { get { return _minor; } set { _minor = value; } }
            public int Tiny
            { get { return _tiny; } set { _tiny = value; } }
        }
    }
    public class ItemExtendedPropertyUtilities
    {
        public static readonly Guid NXOptAttachmentPropertySetId = new Guid("{C2FAC176-45D5-4C50-9A2D-F80F3BBC648B}");
        /// <summary>
        /// Stored as a binary MAPI property in its own property set, so the GUID and name must stay
        /// the same for tags on existing items to be found.
        /// </summary>
        public static readonly ExtendedPropertyDefinition NXOptExtendedPropertyDefinition = new ExtendedPropertyDefinition(NXOptAttachmentPropertySetId, "NXOpt", MapiPropertyType.Binary);

        [DllImport("NXEmailTagCodec.dll")]
        static private extern Int32 EncodeEmailTag(ItemExtProperty.InternalItemExtProperty propertyData, IntPtr outEncodedTagBuffer, Int32 iBufferSize);

        [DllImport("NXEmailTagCodec.dll")]
        static private extern Int32 DecodeEmailTag(IntPtr encodedTagBuffer, Int32 iBufferSize, out ItemExtProperty.InternalItemExtProperty itemExtPropertyData);

        /// <summary>
        /// Returns false only when there is no item, nothing was optimised or encoding yields
        /// nothing; a tag update that fails on both tries still returns true.
        /// </summary>
        public static bool SetProperty(Item updatedBoundItem, ItemExtProperty itemTagData, int optimizedCount)
        {
            if (null == updatedBoundItem || 0 >= optimizedCount)
            {
                return false;
            }

            string jsonifiedItemTag = ConstructJSONItemTag(itemTagData);
            if (jsonifiedItemTag.Length <= 0)
                return false;

            // Two attempts in total, one second apart; the sleep is skipped before the first.
            int retryCount = 2;
            for (int i = 0; i < retryCount; i++)
            {
                if (i > 0)
                    System.Threading.Thread.Sleep(1000);

                if (DoUpdate(updatedBoundItem, jsonifiedItemTag))
                    break;
            }

            return true;
        }

        /// <summary>
        /// A value that is not a byte array is handed on as null, which yields a null result.
        /// </summary>
        public static ItemExtProperty GetProperty(ExtendedProperty prop)
        {
            return DeconstructJSONItemTag(prop.Value as byte[]);
        }

        #region encode/decode

        //for encoding 
        public static string ConstructJSONItemTag(ItemExtProperty itemTagData)
        {
            string jsonifiedData = String.Empty;

            IntPtr outEncodedTagBuffer = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                //We need to pass this byte[] to a COM DLL to determine the output buffer size
                int iAllocByteSize = EncodeEmailTag(itemTagData.PersistentTagData, buffer, 0);
                // The first call with a zero-sized buffer only reports the size needed; zero means
                // the data cannot be encoded.
                if (0 == iAllocByteSize)
                    return String.Empty;

                //Allocate the output buffer global and initialize it to zero - we don't overwrrite here so it is fine
                outEncodedTagBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Byte)) * iAllocByteSize);
                if (IntPtr.Zero == outEncodedTagBuffer)
                    return String.Empty;

                //The output buffer is now allocated so we may further call to prepare encoded JSON data which we can de-encode in ExOpt - for now we simply return a byte[] of JSON strung together
                iAllocByteSize = EncodeEmailTag(itemTagData.PersistentTagData, outEncodedTagBuffer, iAllocByteSize);
                //If this table does not match the original JSON encode table used - the data is 'junk' i.e. it won't be readable   

                //Create a managed buffer to return
                byte[] managedByteArray = new byte[iAllocByteSize];
                Marshal.Copy(outEncodedTagBuffer, managedByteArray, 0, iAllocByteSize);
                jsonifiedData = System.Text.Encoding.UTF8.GetString(managedByteArray);
            }
            catch (Exception e)
            {
                NXLogger.LogError(string.Format("The email tag data couldn't be encoded using JSON: {0}", e.ToString()));
            }
            finally
            {
                // FreeHGlobal with IntPtr.Zero does nothing, so the early returns before
                // allocation are covered by this finally.
                Marshal.FreeHGlobal(outEncodedTagBuffer);
            }

            return jsonifiedData;
        }


        //For de-encoding

        public static ItemExtProperty DeconstructJSONItemTag(byte[] jsonAsBytes)
        {
            //Note: The JSON is encoded at the COM DLL level into a custom format - if the existing encoder table is changed - YOU WILL be UNABLE to decode this JSON data!

            ItemExtProperty itemTagData = null;

            IntPtr bufferIn = IntPtr.Zero;
            try
            {
                //Create an in buffer for bytes in managed memory for input into de-tokenising into data structure
                ItemExtProperty.InternalItemExtProperty itemExtProp = new ItemExtProperty.InternalItemExtProperty();
                // Null or empty input leaves the result null rather than producing a tag with
                // default values.
                if (jsonAsBytes != null && jsonAsBytes.Length > 0)
                {
                    //Write a byte array into unmanaged memory space
                    bufferIn = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Byte)) * jsonAsBytes.Length);
                    if (IntPtr.Zero == bufferIn)
                        return null;

                    Marshal.Copy(jsonAsBytes, 0, bufferIn, jsonAsBytes.Length);
                    // The return value of the decoder is not checked; whatever it writes into the
                    // struct is used.
                    DecodeEmailTag(bufferIn, jsonAsBytes.Length, out itemExtProp);
                    itemTagData = new ItemExtProperty(itemExtProp.Version, itemExtProp.LastModifiedByOptimiser, itemExtProp.HiddenContent);
                }

                //If the de-tokenising table differs from that used to encode - we're stuffed; we cannot decode data thereafter!!!!
            }
            catch (Exception e)
            {
                NXLogger.LogError(string.Format("The email tag data couldn't be decoded from its JSON representation to an ItemExtProperty: {0}", e.ToString()));
            }
            finally
            {
                Marshal.FreeHGlobal(bufferIn);
            }

            return itemTagData;
        }
        #endregion

        /// <summary>
        /// Only sets the property on the in-memory item; saving to the server happens elsewhere.
        /// </summary>
        private static bool DoUpdate(Item updatedBoundItem, String attachExtPropsStr)
        {
            try
            {
                // add prop
                updatedBoundItem.SetExtendedProperty(NXOptExtendedPropertyDefinition, System.Text.Encoding.UTF8.GetBytes(attachExtPropsStr));
            }
            catch (Exception e)
            {
                // Subject and creation date are added to the log only for email messages.
                string bodyStrForLogging = "";
                if (updatedBoundItem is EmailMessage)
                {
                    EmailMessage email = updatedBoundItem as EmailMessage;
                    bodyStrForLogging = string.Format("Email subject: {0}, Email date: {1}", email.Subject, email.DateTimeCreated.ToString());
                }

                NXLogger.LogError(string.Format("The item could not be tagged for the following reason: {0}. {1}", e.ToString(), bodyStrForLogging));
                return false;
            }
            return true;
        }
    }
}
