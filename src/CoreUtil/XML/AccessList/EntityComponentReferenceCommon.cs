using System;
using System.Xml.Serialization;


#region XML data containers

namespace CoreUtil.XML.AccessList
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class AccessListEntry
  {

    private string userIdField;

    private string accessLevelField;

    private string regionAdminField;

    private string nameField;

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string UserId
    {
      get
      {
        return this.userIdField;
      }
      set
      {
        this.userIdField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AccessLevel
    {
      get
      {
        return this.accessLevelField;
      }
      set
      {
        this.accessLevelField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string RegionAdmin
    {
      get
      {
        return this.regionAdminField;
      }
      set
      {
        this.regionAdminField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Name
    {
      get
      {
        return this.nameField;
      }
      set
      {
        this.nameField = value;
      }
    }
  }
}

namespace CoreUtil.XML.ClusterConfig
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
  public class ClusterConfig
  {
    private string serverAccessCodeField;

    private string serverAddressField;

    private string serverIndexField;

    private string serverNameField;

    private string contactEmailField;

    private string serverDescriptionField;

    private string clusterIdField;

    private string loginServerAddressField;

    private string logPathField;

    private string logLevelField;

    private string objectThreadsField;

    private string allowedCharacterSlotsField;

    private string accessRestrictionField;

    private string productLevelRestrictionField;

    private string serverListVisibilityField;

    private string whitelistRequiredField;

    private string backupFrequencyField;

    private string dataDirectoryField;

    private string modDirectoryField;

    private string statsEnabledField;

    private string authenticationEnabledField;

    private string editModeField;

    private string luaEventTrackingLocalRedisField;

    private string messageLogEnabledField;

    private ClusterConfigPerformance[] performanceField;

    private ClusterConfigNetworkSettings[] networkSettingsField;

    private ClusterConfigClientFloodProtection[] clientFloodProtectionField;

    private ClusterConfigHackProtection[] hackProtectionField;

    private ClusterConfigStartingRegionAddress[] startingRegionAddressField;

    private ClusterConfigStartingTemplate[] startingTemplateField;

    private ClusterConfigAutoRestart[] autoRestartField;

    private ClusterConfigMod[] modField;

    private ClusterConfigInGameShop[] inGameShopField;

    private ClusterConfigRegion[] regionField;

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ServerAccessCode
    {
      get
      {
        return this.serverAccessCodeField;
      }
      set
      {
        this.serverAccessCodeField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ServerAddress
    {
      get
      {
        return this.serverAddressField;
      }
      set
      {
        this.serverAddressField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ServerIndex
    {
      get
      {
        return this.serverIndexField;
      }
      set
      {
        this.serverIndexField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ServerName
    {
      get
      {
        return this.serverNameField;
      }
      set
      {
        this.serverNameField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ContactEmail
    {
      get
      {
        return this.contactEmailField;
      }
      set
      {
        this.contactEmailField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ServerDescription
    {
      get
      {
        return this.serverDescriptionField;
      }
      set
      {
        this.serverDescriptionField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ClusterId
    {
      get
      {
        return this.clusterIdField;
      }
      set
      {
        this.clusterIdField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LoginServerAddress
    {
      get
      {
        return this.loginServerAddressField;
      }
      set
      {
        this.loginServerAddressField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LogPath
    {
      get
      {
        return this.logPathField;
      }
      set
      {
        this.logPathField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LogLevel
    {
      get
      {
        return this.logLevelField;
      }
      set
      {
        this.logLevelField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ObjectThreads
    {
      get
      {
        return this.objectThreadsField;
      }
      set
      {
        this.objectThreadsField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AllowedCharacterSlots
    {
      get
      {
        return this.allowedCharacterSlotsField;
      }
      set
      {
        this.allowedCharacterSlotsField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AccessRestriction
    {
      get
      {
        return this.accessRestrictionField;
      }
      set
      {
        this.accessRestrictionField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ProductLevelRestriction
    {
      get
      {
        return this.productLevelRestrictionField;
      }
      set
      {
        this.productLevelRestrictionField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ServerListVisibility
    {
      get
      {
        return this.serverListVisibilityField;
      }
      set
      {
        this.serverListVisibilityField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string WhitelistRequired
    {
      get
      {
        return this.whitelistRequiredField;
      }
      set
      {
        this.whitelistRequiredField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string BackupFrequency
    {
      get
      {
        return this.backupFrequencyField;
      }
      set
      {
        this.backupFrequencyField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DataDirectory
    {
      get
      {
        return this.dataDirectoryField;
      }
      set
      {
        this.dataDirectoryField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ModDirectory
    {
      get
      {
        return this.modDirectoryField;
      }
      set
      {
        this.modDirectoryField = value;
      }
    }


    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string StatsEnabled
    {
      get
      {
        return this.statsEnabledField;
      }
      set
      {
        this.statsEnabledField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AuthenticationEnabled
    {
      get
      {
        return this.authenticationEnabledField;
      }
      set
      {
        this.authenticationEnabledField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string EditMode
    {
      get
      {
        return this.editModeField;
      }
      set
      {
        this.editModeField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LuaEventTrackingLocalRedis
    {
      get
      {
        return this.luaEventTrackingLocalRedisField;
      }
      set
      {
        this.luaEventTrackingLocalRedisField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string MessageLogEnabled
    {
      get
      {
        return this.messageLogEnabledField;
      }
      set
      {
        this.messageLogEnabledField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("Performance", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigPerformance[] Performance
    {
      get
      {
        return this.performanceField;
      }
      set
      {
        this.performanceField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("NetworkSettings", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigNetworkSettings[] NetworkSettings
    {
      get
      {
        return this.networkSettingsField;
      }
      set
      {
        this.networkSettingsField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("ClientFloodProtection", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigClientFloodProtection[] ClientFloodProtection
    {
      get
      {
        return this.clientFloodProtectionField;
      }
      set
      {
        this.clientFloodProtectionField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("HackProtection", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigHackProtection[] HackProtection
    {
      get
      {
        return this.hackProtectionField;
      }
      set
      {
        this.hackProtectionField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("StartingRegionAddress", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public ClusterConfigStartingRegionAddress[] StartingRegionAddress
    {
      get
      {
        return this.startingRegionAddressField;
      }
      set
      {
        this.startingRegionAddressField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("StartingTemplate", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public ClusterConfigStartingTemplate[] StartingTemplate
    {
      get
      {
        return this.startingTemplateField;
      }
      set
      {
        this.startingTemplateField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("AutoRestart", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public ClusterConfigAutoRestart[] AutoRestart
    {
      get
      {
        return this.autoRestartField;
      }
      set
      {
        this.autoRestartField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("Mod", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigMod[] Mod
    {
      get
      {
        return this.modField;
      }
      set
      {
        this.modField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("InGameShop", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigInGameShop[] InGameShop
    {
      get
      {
        return this.inGameShopField;
      }
      set
      {
        this.inGameShopField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("Region", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClusterConfigRegion[] Region
    {
      get
      {
        return this.regionField;
      }
      set
      {
        this.regionField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigNetworkSettings
  {

    private string sendingQueueSizeField;

    private string sendTimeOutField;

    private string sendBufferSizeField;

    private string connectionTimeOutField;

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SendingQueueSize
    {
      get
      {
        return this.sendingQueueSizeField;
      }
      set
      {
        this.sendingQueueSizeField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SendTimeOut
    {
      get
      {
        return this.sendTimeOutField;
      }
      set
      {
        this.sendTimeOutField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SendBufferSize
    {
      get
      {
        return this.sendBufferSizeField;
      }
      set
      {
        this.sendBufferSizeField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ConnectionTimeOut
    {
      get
      {
        return this.connectionTimeOutField;
      }
      set
      {
        this.connectionTimeOutField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigInGameShop
  {

    private string enabledField;

    private string commerceServerURLField;

    private string commerceServerKeyField;

    private string frontEndURLField;

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Enabled
    {
      get
      {
        return this.enabledField;
      }
      set
      {
        this.enabledField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CommerceServerURL
    {
      get
      {
        return this.commerceServerURLField;
      }
      set
      {
        this.commerceServerURLField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CommerceServerKey
    {
      get
      {
        return this.commerceServerKeyField;
      }
      set
      {
        this.commerceServerKeyField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string FrontEndURL
    {
      get
      {
        return this.frontEndURLField;
      }
      set
      {
        this.frontEndURLField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  public class ClusterConfigRegion
  {

    private string serverIndexField;

    private string addressField;

    private string worldNameField;

    private string maxUsersField;

    private string requiredField;

    private string objectThreadsField;

    private string subregionField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ServerIndex
    {
      get
      {
        return this.serverIndexField;
      }
      set
      {
        this.serverIndexField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Address
    {
      get
      {
        return this.addressField;
      }
      set
      {
        this.addressField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string WorldName
    {
      get
      {
        return this.worldNameField;
      }
      set
      {
        this.worldNameField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string MaxUsers
    {
      get
      {
        return this.maxUsersField;
      }
      set
      {
        this.maxUsersField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Required
    {
      get
      {
        return this.requiredField;
      }
      set
      {
        this.requiredField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ObjectThreads
    {
      get
      {
        return this.objectThreadsField;
      }
      set
      {
        this.objectThreadsField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Subregion
    {
      get
      {
        return this.subregionField;
      }
      set
      {
        this.subregionField = value;
      }
    }
  }
}
#endregion
