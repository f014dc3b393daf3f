/*
 * Plain data classes that Newtonsoft.Json fills from the launcher's JSON feeds, with property
 * names matching the JSON keys. ModelList and its ModelData entries describe each game, and
 * ServerController looks them up by id for URLs, flags and ids. SrvList carries the server list,
 * and its custom object is read by key at run time.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    // 获取游戏列表
    public class ModelData
    {
        /// <summary>
        /// Matched by exact string equality in GetModelDataByGame; it is the key for every per-game
        /// lookup.
        /// </summary>
        public string id { get; set; }              // ID
        public string name { get; set; }            // 游戏名
        public string gameName { get; set; }        // 游戏名
        /// <summary>
        /// URL template in which every %s is replaced with the channel id.
        /// </summary>
        public string srvlist { get; set; }         // 游戏列表地址
        /// <summary>
        /// Sent as cpgameid in every signed SDK request and in the third-party return URL.
        /// </summary>
        public string operid { get; set; }          // Key1
        /// <summary>
        /// Base for the version file, full zip and patch downloads. An empty value makes the
        /// version and full-zip URL getters return null.
        /// </summary>
        public string winURL { get; set; }          // 游戏窗口显示界面地址
        public string imageURL { get; set; }        // 公告滚动图地址
        public string noticeRUL { get; set; }       // 公告跳转地址
        public string noticeMoreURL { get; set; }   // 公告更多地址
        public string homeURL { get; set; }         // 首页更多地址
        public string rechargeURL { get; set; }     // 充值
        public string strategyURL { get; set; }     // 攻略
        public string helpURL { get; set; }         // 帮助
        /// <summary>
        /// Only the string "1" turns on real-name checks, and only together with anti-addiction.
        /// </summary>
        public string realName { get; set; }        // 实名制开关
        public string giftUrl { get; set; }         // 礼包
        /// <summary>
        /// The string "1" enables quick registration in CheckQuickRegist.
        /// </summary>
        public string register { get; set; }        // 注册方式

        /// <summary>
        /// Sent as game_id, and only when non-empty.
        /// </summary>
        public string gid { get; set; }        // SDK游戏ID

        /// <summary>
        /// Returned as is by GetFrogetUrl and used as the forgot-password URL outside the norvefen
        /// SDK.
        /// </summary>
        public string pwd { get; set; }        // 是否启用密码

        public string agreement { get; set; }         // 用户协议地址

        /// <summary>
        /// GetOpenDay returns -1 instead when no game matches the id.
        /// </summary>
        public int openday{get;set;}//开服时间

    }

    public class ModelList
    {
        public string resVer { get; set; }                  // 公共版本
        public string refer { get; set; }                   // 参考链接
        public string urlsuffix { get; set; }               // 参考地址
        public string currVersion { get; set; }             // 最新版本
        public string reviewVersion { get; set; }           // 审核版本
        public IList<ModelData> modData { get; set; }       // 游戏入口数据表

        public string GetRegtimeUrl { get; set; }       // 获取注册时间接口
    }

    // 获取选服列表
    public class SrvInfo
    {
        public string srvip { get; set; }           // 服务器IP
       
        public string srvid { get; set; }           // 服务器ID
        
        public string srvname { get; set; }         // 服务器名
        
        public string port { get; set; }            // 服务器端口
        
        public string beta { get; set; }            // 服务器版本 0正式 1测试
        
        public string state { get; set; }           // 服务器状态 0正常 1维护 2爆满 3推荐
        
        public string urlsuffix { get; set; }
        public string tag { get; set; }           // 服务器标签 
    }

    public class SrvGroup
    {
        public string name { get; set; }          // 分组名称

        public string tag { get; set; }          // 分组标签
    }

    public class Costom
    {
        public string clientIPUrl { get; set; }       // 获取选定服务器客户端IP
        public string announceUrl { get; set; }       // 获取公告地址
        public string roleinfoUrl { get; set; }       // 获取角色信息地址
    }

    public class SrvList
    {
        public string refer { get; set; }           // 参考链接
        public IList<SrvInfo> serverData { get; set; }  // 选服
        public IList<SrvGroup> serverGroup { get; set; }  // 选服
        public List<string> whitelist { get; set; }
        public List<string> referArr { get; set; }

        /// <summary>
        /// Read by key: roleinfoUrl, Mac and clientIPUrl. Each key must be present for its getter
        /// to return a value.
        /// </summary>
        public JObject custom { get; set; }  // 自定义URL
    }

    public class GroupData
    {
        public List<SrvInfo> serverList { get; set; }      // 服务器
        public string name { get; set; }          // 分组名称
        public string tag { get; set; }          // 分组标签
    }

    // 获取滚动图片列表
    public class ImageData
    {
        public string img { get; set; }             // 图片URL
        public string url { get; set; }             // 跳转URL
    }

    public class ImageList
    {
        public IList<ImageData> flash { get; set; } // 图片
    }

    // 获取滚动公告列表
    public class NoticeData
    {
        public string title { get; set; }           // 标题
        public string url { get; set; }             // 跳转URL
    }

    public class NoticeList
    {
        public IList<NoticeData> news { get; set; } // 公告
    }

    public class GameVersion
    {
        /// <summary>
        /// Compared as plain strings in CheckGameUpdate, so any difference, not only a higher
        /// number, counts as needing an update.
        /// </summary>
        public string version { get; set; }
    }

    public class LauncherBg
    {
        public string img { get; set; }
        public string version { get; set; }
    }

    public class LauncherBgList
    {
        public IList<LauncherBg> bg { get; set; }
    }


}
