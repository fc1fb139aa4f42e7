using Mapster;

namespace GARTELIX.ConfigModule.Mappings
{
    /// <summary>
    /// 描述 -- 配置备份映射配置
    /// </summary>
    public static class ConfigBackupMappingConfig
    {
        /// <summary>
        /// 描述 -- 注册配置
        /// </summary>
        public static void Register() 
        {
            // Applies to the global default config, so every Mapster mapping skips null source
            // members.
            TypeAdapterConfig.GlobalSettings.Default.IgnoreNullValues(true);
        }
    }
}
