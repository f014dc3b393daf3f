namespace VelleLio
{
    /// <summary>
    /// 数据上传类型
    /// </summary>
	public enum REPORT_TYPE
	{
		/// <summary>
		/// Values start at 1 and count up, so StartGame is 5.
		/// </summary>
		Launcher = 1,  //启动器启动
		Download,	   //下载游戏资源
		Regist,		   //注册
		ThirdRegist,   //第三方平台注册
		StartGame, 	   //启动游戏
	}

    public enum SDK_ID_ENUM
    {
        test,
        norvefen,
        norvefen_mobile,
        selsavik,
    }
}
