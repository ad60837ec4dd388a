/*
 * Holds string constants for resource-server addresses. Two of them end in an empty query
 * parameter, so callers append a relative path to them.
 */
namespace HotFix_Project {

	internal class CommonConstants {

		// 获取文件长度
		public const string URL_GET_RESOURCE_FILE_LENGTH = "http://resource.game.example/uni-id-cf?action=getResourceFileLength&relativePath=";

		// 重定向服务器真正的地址
		public const string URL_REDIRECT_TO_REAL_URL = "http://resource.game.example/uni-id-cf?action=redirectRealResourcePath&relativePath=";

		public const string RESOURCE_ZIP = "http://resource2.game.example/zip";

		public const string RESOURCE_IMG = "http://resource2.game.example/finalImg";

		private CommonConstants() {}

	}

}
