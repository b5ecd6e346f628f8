/*
 * Only version and data reach the XML; save is skipped.
 */
using System.Xml.Serialization;

[XmlRoot("SaveGame")]
public class SaveGameContainerV2
{
	public int version;
	public string data;
	[XmlIgnore]
	public EncryptedSaveData save = new EncryptedSaveData();
}
