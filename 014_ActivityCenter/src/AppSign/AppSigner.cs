using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace AppSign
{
    /// <summary>
    /// AppSigner class has the static method GetSignature, which returns an MD5 hash
    /// of the passed in file.  It uses some hard-coded salt so that the file can't be modified.
    /// </summary>
    public static class AppSigner
    {
        // Placeholder salt values.
        private static readonly byte[] mSmartPrivateKey =
            new byte[] { 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01 };
        /// <summary>
        /// Each level has its own salt, so one file yields a different signature per level, which
        /// is how GetSignatureLevel tells the levels apart. This array is used for
        /// DEVELOPER_SIGNED.
        /// </summary>
        private static readonly byte[] mTechnologyPartnerPrivateKey =
            new byte[] { 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02 };
        private static readonly byte[] mUnverifiedDeveloperPrivateKey =
            new byte[] { 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03 };

        /// <summary>
        /// For the given location of an .exe, this method will read the info.xml in same folder as pathToExe,
        /// determine exe signature, and return whether or not this exe is UNSIGNED, SMART_SIGNED,
        /// DEVELOPER_SIGNED, or UNVERIFIED_DEVELOPER_SIGNED.
        /// 
        /// NOTE: It also verifies this against the file contents, so if the exe is changed, it will be considered UNSIGNED. 
        /// 
        /// Use GetSignature(pathToExe, level) to get the MD5 of a file. 
        /// Use SignApplication(string, SignatureLevel) to sign an application.
        /// </summary>
        /// <param name="pathToExe">The path to an exe, including full path and .exe.</param>
        /// <returns>The signature level of the exe.</returns>
        public static SignatureLevel GetSignatureLevel(string pathToExe)
        {
     
            // Read signature from infoFile
            string signatureFromInfoXml = "";
            // info.xml is always looked for in the same folder as the exe, as SignApplication
            // writes it.
            string folderPath = Path.GetDirectoryName(pathToExe);
           
            string infoFilePath = Path.Combine(folderPath, "info.xml");
            // With no info.xml the signature stays empty, which GetSignatureLevel reports as
            // UNSIGNED.
            if (File.Exists(infoFilePath))
	        {
                //info.xml is looked up for "applicationSignature" node, if it is not found looks for "Signature" node.
                //Attempt to open and find signature
                try
                {
                    // True means the 3.0 layout (root TableApplicationInfo, node
                    // applicationSignature); false means the 2.0 layout (root TableApplication,
                    // node Signature).
                    bool isParth3 = true;

                    XmlDocument doc = new XmlDocument();
                    // A load or parse failure goes to the catch below, leaving the signature
                    // empty, so the result is UNSIGNED rather than an exception.
                    doc.Load(infoFilePath);

                    //version 3.0 of info.xml information.
                    XmlNode applicationNode = doc.SelectSingleNode("TableApplicationInfo");

                    //if version 3.0 of info.xml information node is not found
                    if (applicationNode == null)
                    {
                        //load version 2.0 node
                        applicationNode = doc.SelectSingleNode("TableApplication");

                        //if the version 2.0 node found.
                        if (applicationNode != null)
                            isParth3 = false;
                        else //Both tags are not found through an invalid info.xml exception
                            throw new InvalidOperationException("Invalid xml info.xml file");
                    }

                    XmlNode tmpNode;
                    //if info.xml is for version 3.0, look for "applicationSignature" node
                    if (isParth3)
                    {
                        if ((tmpNode = applicationNode.SelectSingleNode("applicationSignature")) != null)
                            signatureFromInfoXml = tmpNode.InnerText.Trim();
                    }
                    else //info.xml is for version 2.0, look for "Signature" node
                    {
                        // Primitives don't have this node signature.
                        if ((tmpNode = applicationNode.SelectSingleNode("Signature")) != null)
                            signatureFromInfoXml = tmpNode.InnerText.Trim();
                    }
                }
                //If the attempt to find the signature fails with any exception do nothing.
                catch (Exception)
                {
                    //do nothing 
                }
	        }


            // The signature is trimmed above, so surrounding whitespace in info.xml does not stop
            // a match.
            return GetSignatureLevel(pathToExe, signatureFromInfoXml);
        }

        /// <summary>
        /// This function sets the signature level in info.xml file and in the application.  It 
        /// calculates the MD5 signature, and then writes it out to the info.xml specifying 
        /// whether the application is trusted.
        /// </summary>
        /// <param name="pathToExe">The full path to the executable app you want to sign.</param>
        /// <param name="signatureLevel">Specify whether this is UNSIGNED, SMART_SIGNED, or DEVELOPER_SIGNED.</param>
        public static void SignApplication(string pathToExe, SignatureLevel signatureLevel)
        {
            string infoFile;
       
            // Same location GetSignatureLevel reads, so a signed exe and its info.xml must stay in
            // one folder.
            infoFile = Path.Combine(Path.GetDirectoryName(pathToExe), "info.xml");

            // Make sure file exists before trying to hash it.
            if (!File.Exists(pathToExe))
                // Can't sign a non-existent file, so lets throw
                throw new Exception("Cannot find binary at " + pathToExe);

            // A file under 8 bytes is taken as empty and overwritten with a fresh 2.0 root.
            // Anything larger is kept and only its signature node changes.
            bool forceToCreate = false;
            // Looks like prim files copied have 0 bytes
            if (File.Exists(infoFile))
            {
                FileInfo info = new FileInfo(infoFile);
                if (info.Length < 8)
                    forceToCreate = true;
            }
            
            // If info.xml file does not exist we create, if it is empty(0 bytes) we create also 
            // Otherwise, we do nothing
            if (!File.Exists(infoFile) || forceToCreate)
            {                
                    // A new file gets the 2.0 root, so the signature below goes into a Signature
                    // node.
                    XmlDocument doc = new XmlDocument();
                    XmlElement rootNode = doc.CreateElement("TableApplication");
                    doc.AppendChild(rootNode);                   
                    doc.Save(infoFile);                                 
            }

            // get signature of file
            string signature = GetSignature(pathToExe, signatureLevel);
            
            // Any read, parse or save failure comes out as one Exception with the same message
            // whatever the cause.
            try
            {
                //this is patch to allow 2.0 technology partner update but not break things by requiring changed info.xml
                bool isParth3 = true;

                XmlDocument doc = new XmlDocument();
                doc.Load(infoFile);
                //new info.xml is looked up for this node
                XmlNode applicationNode = doc.SelectSingleNode("TableApplicationInfo");

                //if not found check the old one for backwards compatibility
                if (applicationNode == null)
                {
                    applicationNode = doc.SelectSingleNode("TableApplication");

                    if (applicationNode != null)
                        isParth3 = false;
                    else //Or it is invalid
                        throw new InvalidOperationException("Invalid xml info.xml file");
                }
                   
                XmlNode appSignatureNode = null; 
                //if it is new one look for applicationSignature
                if (isParth3)
                {
                    // An existing node is overwritten, otherwise one is appended, so signing again
                    // leaves a single signature node.
                    if ((appSignatureNode = applicationNode.SelectSingleNode("applicationSignature")) != null)
                        appSignatureNode.InnerText = signature;
                    else
                    {
                        XmlElement sig = doc.CreateElement("applicationSignature");
                        sig.InnerText = signature;
                        applicationNode.AppendChild(sig);
                    }
                }
                else  //if not look for old one
                {
                    // Same replace-or-append rule for the 2.0 layout.
                    if ((appSignatureNode = applicationNode.SelectSingleNode("Signature")) != null)
                        appSignatureNode.InnerText = signature;
                    else
                    {
                        XmlElement sig = doc.CreateElement("Signature");
                        sig.InnerText = signature;
                        applicationNode.AppendChild(sig);
                    }
                }

                doc.Save(infoFile);
            }
            catch (Exception)
            {
                    //If info.xml cannot be read or saved, tell the developer
                    throw new Exception("Cannot sign application, error in or writing to info.xml.  Remove or ensure you have the right permissions");
            }
        }

        // Internal function, uses string to verify
        private static SignatureLevel GetSignatureLevel(string pathToExe, string aSignature)
        {
            // Anything shorter than 10 characters, including the empty string, is UNSIGNED without
            // reading the file. A real signature is 32 hex characters.
            if (aSignature.Length < 10)
                return SignatureLevel.UNSIGNED;

            // Each check hashes the whole file again, so a signature that matches no level reads
            // the file three times. The match is ordinal and case-sensitive, so an uppercased
            // value in info.xml reads as UNSIGNED.
            if (aSignature.Equals(GetSignature(pathToExe, SignatureLevel.SMART_SIGNED)))
                return SignatureLevel.SMART_SIGNED;

            if (aSignature.Equals(GetSignature(pathToExe, SignatureLevel.DEVELOPER_SIGNED)))
                return SignatureLevel.DEVELOPER_SIGNED;

            if (aSignature.Equals(GetSignature(pathToExe, SignatureLevel.UNVERIFIED_DEVELOPER_SIGNED)))
                return SignatureLevel.UNVERIFIED_DEVELOPER_SIGNED;
            return SignatureLevel.UNSIGNED;
        }

        /// <summary>
        /// UNSIGNED is first, so it is the default value (0) of this enum.
        /// </summary>
        public enum SignatureLevel
        {
            UNSIGNED,
            SMART_SIGNED,
            DEVELOPER_SIGNED,
            UNVERIFIED_DEVELOPER_SIGNED
        }
        
        /// <summary>
        /// Returns lowercase hex of MD5(MD5(file) followed by the level's salt). Example:
        /// SMART_SIGNED hashes 16 + 10 = 26 bytes and returns 32 characters. Returns "" for a
        /// missing file or for UNSIGNED.
        /// </summary>
        public static String GetSignature(string file, SignatureLevel level)
        {
            // First make sure the file exists and then we'll return a hash out.
            if (File.Exists(file))
            {
                StringBuilder sb = new StringBuilder();
                // FileShare.ReadWrite lets the file be hashed while another process still has it
                // open for writing.
                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                MD5 md5CryptoProvider = new MD5CryptoServiceProvider();
                // First hash the file
                byte[] fileHash = md5CryptoProvider.ComputeHash(fs);

                fs.Close();
                byte[] privKeyToUse;
                switch (level) {
                    case SignatureLevel.DEVELOPER_SIGNED: {
                        privKeyToUse = mTechnologyPartnerPrivateKey;
                        break;
                    }
                    case SignatureLevel.SMART_SIGNED: {
                        privKeyToUse = mSmartPrivateKey;
                        break;
                    }
                    case SignatureLevel.UNVERIFIED_DEVELOPER_SIGNED: {
                        privKeyToUse = mUnverifiedDeveloperPrivateKey;
                        break;
                    }
                    // UNSIGNED has no salt. The "" it returns can never match in
                    // GetSignatureLevel, because of the length check there.
                    default:
                        return "";
                }

                // Then image the hash that results by adding the salt to it.
                byte[] combinedHashAndPrivKey = new byte[fileHash.Length + privKeyToUse.Length];
                // File hash first, then salt. Swapping the order changes every signature and
                // invalidates already signed files.
                System.Buffer.BlockCopy(fileHash, 0, combinedHashAndPrivKey, 0, fileHash.Length);
                System.Buffer.BlockCopy(privKeyToUse, 0, combinedHashAndPrivKey, fileHash.Length, privKeyToUse.Length);

                // Then compute the hash of that
                byte[] combinedHash = md5CryptoProvider.ComputeHash(combinedHashAndPrivKey);

                // And then get the hex of each byte from the above hash
                foreach (byte b in combinedHash)
                    sb.Append(b.ToString("x2"));

                // "x2" gives two lowercase digits per byte, the form SignApplication writes and
                // GetSignatureLevel compares against.
                String signature = sb.ToString();
                return signature;
            }
            else
            {
                return "";
            }
        }
    }
}
