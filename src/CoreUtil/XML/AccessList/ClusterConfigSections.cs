namespace CoreUtil.XML.ClusterConfig
{
  // The ClusterConfig sections the generated model names; no member of them is read.
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigPerformance { }

  /// <summary>
  /// Each carries AnonymousType so the serializer treats it as an inline element type. With no
  /// members, any child content of these sections is left unread.
  /// </summary>
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigClientFloodProtection { }

  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigHackProtection { }

  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigStartingRegionAddress { }

  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigStartingTemplate { }

  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigAutoRestart { }

  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigMod { }
}
