// Stand-in for the ChineseConverter library: converts simplified Chinese to traditional (Taiwan forms) with a phrase table and a character table.
using System;
using System.Collections.Generic;
using System.Text;

namespace ChineseConverter
{
    public static class ChineseStringConverter
    {
        // Simplified→traditional character pairs; characters written the same in both scripts are not listed.
        private const string CharPairs = @"
丑醜 专專 业業 丛叢 东東 丝絲 丢丟 两兩 严嚴 丧喪 个個 丰豐 临臨 为為 举舉 么麼 义義 乌烏 乐樂 乔喬 习習 乡鄉 书書 买買 乱亂 争爭 于於 亏虧 云雲 亚亞
产產 亩畝 亲親 亿億 仅僅 从從 仓倉 仪儀 们們 价價 众眾 优優 伙夥 会會 伞傘 伟偉 传傳 伤傷 伦倫 伪偽 体體 余餘 佣傭 侠俠 侣侶 侥僥 侦偵 侧側 侨僑 俩倆
俭儉 债債 倾傾 偿償 储儲 儿兒 兑兌 党黨 兰蘭 关關 兴興 兹茲 养養 兽獸 内內 冈岡 册冊 写寫 军軍 农農 冲衝 决決 况況 冻凍 净淨 准準 凉涼 减減 几幾 凤鳳
凭憑 凯凱 击擊 划劃 刘劉 则則 刚剛 创創 删刪 别別 刹剎 刽劊 剂劑 剑劍 剥剝 剧劇 劝勸 办辦 务務 动動 励勵 劲勁 劳勞 势勢 勋勳 匀勻 区區 医醫 华華 协協
单單 卖賣 卢盧 卧臥 卫衛 却卻 厂廠 厅廳 历歷 厉厲 压壓 厌厭 厕廁 厢廂 厦廈 厨廚 县縣 参參 双雙 发發 变變 叙敘 叠疊 叶葉 号號 叹嘆 叽嘰 后後 吓嚇 吕呂
吗嗎 吨噸 听聽 启啟 吴吳 呕嘔 员員 呛嗆 呜嗚 咏詠 咙嚨 响響 哑啞 哗嘩 哟喲 唠嘮 唤喚 啸嘯 喷噴 喽嘍 嘱囑 团團 园園 围圍 国國 图圖 圆圓 圣聖 场場 坏壞
块塊 坚堅 坛壇 坝壩 坟墳 坠墜 垒壘 垦墾 垫墊 堕墮 墙牆 壮壯 声聲 壳殼 壶壺 处處 备備 复復 够夠 头頭 夹夾 夺奪 奋奮 奖獎 奥奧 妆妝 妇婦 妈媽 妩嫵 娄婁
娇嬌 娱娛 婴嬰 孙孫 学學 孪孿 宁寧 宝寶 实實 宠寵 审審 宪憲 宫宮 宽寬 宾賓 寝寢 对對 寻尋 导導 寿壽 将將 尔爾 尘塵 尝嘗 尧堯 尸屍 尽盡 层層 屉屜 属屬
屡屢 岁歲 岂豈 岗崗 岛島 岭嶺 峡峽 峦巒 币幣 帅帥 师師 帐帳 帘簾 帜幟 带帶 帧幀 帮幫 并並 广廣 庄莊 庆慶 庐廬 库庫 应應 庙廟 庞龐 废廢 开開 异異 弃棄
张張 弥彌 弯彎 弹彈 强強 归歸 当當 录錄 彦彥 彻徹 径徑 忆憶 忏懺 忧憂 怀懷 态態 怂慫 怜憐 总總 恋戀 恒恆 恳懇 恶惡 恼惱 悦悅 悬懸 悯憫 惊驚 惧懼 惨慘
惩懲 惫憊 惯慣 愠慍 愤憤 愿願 戏戲 战戰 户戶 扑撲 执執 扩擴 扪捫 扫掃 扬揚 扰擾 抚撫 抛拋 抠摳 抡掄 抢搶 护護 报報 担擔 拟擬 拣揀 拥擁 拦攔 拧擰 拨撥
择擇 挂掛 挚摯 挞撻 挠撓 挡擋 挣掙 挤擠 挥揮 捞撈 损損 捡撿 换換 据據 掳擄 掷擲 掺摻 揽攬 搁擱 搂摟 搅攪 携攜 摄攝 摆擺 摇搖 摊攤 撑撐 撵攆 敌敵 敛斂
数數 斋齋 斗鬥 斩斬 断斷 无無 旧舊 时時 旷曠 昙曇 昵暱 显顯 晋晉 晒曬 晓曉 晕暈 晖暉 暂暫 术術 机機 杀殺 杂雜 权權 条條 来來 杨楊 杰傑 极極 构構 枢樞
枣棗 枪槍 枫楓 柜櫃 标標 栈棧 栋棟 栏欄 树樹 样樣 档檔 桥橋 桨槳 桩樁 梦夢 检檢 椭橢 楼樓 榄欖 槛檻 横橫 欢歡 欧歐 歼殲 残殘 毁毀 毕畢 毙斃 毡氈 气氣
氢氫 汇匯 汉漢 汤湯 汹洶 沟溝 没沒 沦淪 沪滬 泞濘 泪淚 泻瀉 泼潑 泽澤 洁潔 洒灑 洼窪 浅淺 浆漿 浇澆 浊濁 测測 济濟 浏瀏 浑渾 涂塗 涌湧 涛濤 涝澇 涡渦
涣渙 润潤 涨漲 渊淵 渍漬 渎瀆 渐漸 渔漁 渗滲 温溫 游遊 湾灣 湿濕 溃潰 滚滾 滞滯 满滿 滤濾 滥濫 滩灘 潇瀟 潜潛 澜瀾 灭滅 灯燈 灵靈 灾災 灿燦 炉爐 炖燉
炜煒 点點 炼煉 烁爍 烂爛 烛燭 烟煙 烦煩 烧燒 烫燙 热熱 焕煥 焖燜 爱愛 爷爺 牍牘 牵牽 牺犧 犊犢 状狀 犷獷 犹猶 狞獰 独獨 狭狹 狮獅 狰猙 狱獄 猎獵 猕獼
猪豬 猫貓 猬蝟 献獻 獭獺 玛瑪 玮瑋 环環 现現 珑瓏 琼瓊 瑶瑤 瓯甌 电電 画畫 畅暢 疖癤 疗療 疡瘍 疮瘡 疯瘋 痒癢 痪瘓 痴癡 瘾癮 皱皺 盏盞 盐鹽 监監 盖蓋
盗盜 盘盤 眬矓 着著 睁睜 睐睞 瞒瞞 矫矯 矶磯 矿礦 码碼 砖磚 砚硯 砾礫 础礎 硕碩 确確 碍礙 碱鹼 礼禮 祯禎 祷禱 祸禍 禄祿 禅禪 离離 秃禿 秆稈 种種 积積
称稱 秽穢 税稅 稣穌 稳穩 穷窮 窃竊 窍竅 窝窩 窥窺 竖豎 竞競 笃篤 笋筍 笔筆 笺箋 笼籠 筑築 筝箏 筹籌 签簽 简簡 篓簍 篮籃 籁籟 类類 粤粵 粮糧 紧緊 纠糾
红紅 纤纖 约約 级級 纪紀 纬緯 纯純 纱紗 纲綱 纳納 纵縱 纷紛 纸紙 纹紋 纺紡 纽紐 线線 练練 组組 绅紳 细細 织織 终終 绊絆 绍紹 经經 绑綁 绒絨 结結 绕繞
绘繪 给給 络絡 绝絕 统統 绢絹 绣繡 继繼 绩績 绪緒 续續 绳繩 维維 绵綿 绸綢 综綜 绿綠 缀綴 缅緬 缆纜 缎緞 缓緩 缔締 缕縷 编編 缘緣 缚縛 缝縫 缠纏 缤繽
缩縮 缭繚 缰韁 缴繳 网網 罗羅 罚罰 罢罷 羁羈 翘翹 耸聳 耻恥 聂聶 聋聾 职職 联聯 聪聰 肃肅 肠腸 肤膚 肮骯 肾腎 肿腫 胀脹 胁脅 胆膽 胜勝 胧朧 胶膠 脉脈
脍膾 脏髒 脐臍 脑腦 脓膿 脚腳 脱脫 脸臉 腊臘 腻膩 腾騰 舆輿 舰艦 舱艙 艰艱 艳豔 艺藝 节節 芦蘆 苇葦 苍蒼 苏蘇 苹蘋 范範 茎莖 茧繭 荆荊 荐薦 荚莢 荞蕎
荡蕩 荣榮 荤葷 荧熒 荫蔭 药藥 莅蒞 莱萊 莲蓮 获獲 莹瑩 莺鶯 萝蘿 萤螢 营營 萧蕭 萨薩 蒋蔣 蓝藍 蓦驀 蔷薔 蔼藹 蕴蘊 虏虜 虑慮 虚虛 虫蟲 虽雖 虾蝦 蚀蝕
蚁蟻 蚂螞 蚕蠶 蛊蠱 蛮蠻 蛰蟄 蜗蝸 蝇蠅 蝉蟬 蝎蠍 衅釁 衔銜 补補 衬襯 衮袞 袄襖 袅裊 袜襪 袭襲 装裝 裤褲 褛褸 见見 观觀 规規 觅覓 视視 览覽 觉覺 觑覷
触觸 誉譽 誊謄 计計 订訂 认認 讥譏 讨討 让讓 训訓 议議 讯訊 记記 讲講 讶訝 许許 论論 讼訟 讽諷 设設 访訪 诀訣 证證 评評 诅詛 识識 诈詐 诉訴 诊診 词詞
译譯 试試 诗詩 诚誠 话話 诞誕 询詢 该該 详詳 诫誡 语語 误誤 诱誘 说說 诵誦 请請 诸諸 诺諾 读讀 课課 谁誰 调調 谅諒 谈談 谊誼 谋謀 谍諜 谎謊 谐諧 谓謂
谜謎 谢謝 谣謠 谦謙 谨謹 谬謬 谱譜 谴譴 贝貝 贞貞 负負 贡貢 财財 责責 贤賢 败敗 账帳 货貨 质質 贩販 贪貪 贫貧 购購 贮貯 贯貫 贱賤 贴貼 贵貴 贷貸 贸貿
费費 贺賀 贼賊 赂賂 赃贓 资資 赋賦 赌賭 赎贖 赏賞 赐賜 赔賠 赖賴 赚賺 赛賽 赞贊 赠贈 赢贏 赵趙 赶趕 趋趨 跃躍 践踐 跷蹺 跻躋 踌躊 踪蹤 躏躪 躯軀 车車
轧軋 轨軌 轩軒 转轉 轮輪 软軟 轰轟 轴軸 轻輕 载載 轿轎 较較 辅輔 辆輛 辈輩 辉輝 辐輻 辑輯 输輸 辙轍 辞辭 辩辯 辫辮 边邊 辽遼 达達 迁遷 过過 迈邁 运運
还還 这這 进進 远遠 违違 连連 迟遲 迹跡 适適 选選 逊遜 递遞 逻邏 遗遺 遥遙 邓鄧 邮郵 邻鄰 郁鬱 郑鄭 酝醞 酱醬 酿釀 释釋 里裡 鉴鑑 针針 钉釘 钓釣 钗釵
钝鈍 钞鈔 钟鐘 钢鋼 钥鑰 钦欽 钩鉤 钮鈕 钱錢 钳鉗 钻鑽 铁鐵 铃鈴 铅鉛 铜銅 铝鋁 铠鎧 铭銘 铲鏟 银銀 铸鑄 铺鋪 链鏈 销銷 锁鎖 锄鋤 锅鍋 锈鏽 锋鋒 锐銳
错錯 锚錨 锡錫 锣鑼 锤錘 锦錦 锭錠 键鍵 锯鋸 锻鍛 镀鍍 镇鎮 镐鎬 镖鏢 镜鏡 镰鐮 镶鑲 长長 门門 闪閃 闭閉 问問 闯闖 闲閒 间間 闷悶 闸閘 闹鬧 闺閨 闻聞
阀閥 阁閣 阂閡 阅閱 阎閻 阐闡 阔闊 阕闋 队隊 阳陽 阴陰 阵陣 阶階 际際 陆陸 陈陳 陨隕 险險 随隨 隐隱 隶隸 难難 雏雛 雳靂 雾霧 霁霽 静靜 靥靨 鞑韃 韦韋
韩韓 韵韻 页頁 顶頂 顷頃 项項 顺順 须須 顽頑 顾顧 顿頓 预預 领領 颇頗 频頻 颗顆 题題 颜顏 额額 颠顛 颤顫 风風 飘飄 飞飛 饥飢 饭飯 饮飲 饰飾 饱飽 饲飼
饵餌 饶饒 饺餃 饼餅 饿餓 馅餡 馆館 馈饋 馒饅 马馬 驭馭 驯馴 驰馳 驱驅 驳駁 驴驢 驶駛 驻駐 驼駝 驾駕 骂罵 骄驕 骆駱 验驗 骏駿 骑騎 骗騙 骚騷 骤驟 髅髏
鬓鬢 鱼魚 鲁魯 鲍鮑 鲜鮮 鲤鯉 鲨鯊 鲸鯨 鳄鱷 鳌鰲 鳞鱗 鸟鳥 鸡雞 鸣鳴 鸥鷗 鸦鴉 鸭鴨 鸽鴿 鸿鴻 鹅鵝 鹉鵡 鹊鵲 鹏鵬 鹤鶴 鹦鸚 鹰鷹 黄黃 齐齊 齿齒 龄齡
龙龍 龚龔 龛龕 龟龜";

        // Words whose characters convert differently from the character table (one simplified character, several traditional ones).
        private const string PhrasePairs = @"
发型=髮型 头发=頭髮 理发=理髮 染发=染髮 白发=白髮 金发=金髮 毛发=毛髮 假发=假髮 皇后=皇后 王后=王后 太后=太后 后羿=后羿
复制=複製 重复=重複 复杂=複雜 复印=複印 复数=複數 复合=複合 回复=回覆 答复=答覆 反复=反覆 关系=關係 联系=聯繫 维系=維繫
收获=收穫 历法=曆法 日历=日曆 农历=農曆 阳历=陽曆 阴历=陰曆 心脏=心臟 内脏=內臟 肝脏=肝臟 准许=准許 批准=批准 不准=不准
标签=標籤 抽签=抽籤 老板=老闆 词汇=詞彙 游泳=游泳 上游=上游 下游=下游 公里=公里 英里=英里 里程=里程 邻里=鄰里 茶几=茶几
几乎=幾乎 干净=乾淨 干燥=乾燥 饼干=餅乾 干杯=乾杯 干什么=幹什麼 能干=能幹 干部=幹部 干活=幹活 干扰=干擾 特征=特徵 象征=象徵
面条=麵條 面包=麵包 面粉=麵粉 手表=手錶 钟表=鐘錶 放松=放鬆 松开=鬆開 轻松=輕鬆 北斗=北斗 斗篷=斗篷 漏斗=漏斗 防御=防禦
抵御=抵禦 采集=採集 采取=採取 采用=採用 采购=採購 采矿=採礦 台风=颱風 制造=製造 制作=製作 制品=製品 绘制=繪製 印制=印製
炼制=煉製 调制=調製 杂志=雜誌 标志=標誌 注册=註冊 注释=註釋 注解=註解 胡须=鬍鬚 胡子=鬍子 精致=精緻 细致=細緻";

        private static readonly Dictionary<char, char> Chars = new Dictionary<char, char>();
        private static readonly Dictionary<string, string> Phrases = new Dictionary<string, string>();
        private static readonly int MaxPhraseLength;

        static ChineseStringConverter()
        {
            var ws = new[] { ' ', '\r', '\n' };
            foreach (var pair in CharPairs.Split(ws, StringSplitOptions.RemoveEmptyEntries))
            {
                Chars[pair[0]] = pair[1];
            }
            foreach (var pair in PhrasePairs.Split(ws, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                Phrases[parts[0]] = parts[1];
                MaxPhraseLength = Math.Max(MaxPhraseLength, parts[0].Length);
            }
        }

        // Longest phrase match first, then character by character; anything not in the tables is kept.
        public static string ToTraditional(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            var sb = new StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                int len = Math.Min(MaxPhraseLength, s.Length - i);
                string phrase = null;
                for (; len > 1; len--)
                {
                    if (Phrases.TryGetValue(s.Substring(i, len), out phrase))
                    {
                        break;
                    }
                }
                if (phrase != null)
                {
                    sb.Append(phrase);
                    i += len;
                    continue;
                }
                sb.Append(Chars.TryGetValue(s[i], out char t) ? t : s[i]);
                i++;
            }
            return sb.ToString();
        }
    }
}
