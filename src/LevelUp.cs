/*
 * Handles a level-up request for the local player. Below level 200 it sends the LEVEL_UP command
 * at once; from 200 on it first shows a confirmation prompt with a cost taken from a table.
 * Nothing happens when the player's data is not found.
 */
namespace HotFix_Project
{
    public class LevelUp
    {
        public static void LevelUpAction(PeltaRen.LevelUp levelUpObj)
        {
            PeltaRen.CharacterBean characterBean= GyUtils.Instance.FindMyPlayerData();
            if(null== characterBean)
            {
                return;
            }
            if (characterBean.level < 200)
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.LEVEL_UP);
                WebSocketChannelClient.Send(dos.ToByteArray());
                return;
            }
            int[] moneyArr = new int[]
            {
                20000000,
				22000000,
                24200000,
				26620000,
				29282000,
				32210200,
				35431220,
				38974342,
				42871776,
				47158953,
				51874849,
				57062334,
				62768567,
				69045424,
				75949966,
				83544963,
				91899459,
				101089405,
				111198346,
				122318180,
				134549998,
				148004998,
				162805498,
				179086048,
				196994653,
				216694118,
				238363530,
				262199883,
				288419872,
				317261859,
				348988045,
				383886849,
				422275534,
				464503088,
				510953397,
				562048736,
				618253610,
				680078971,
				748086868,
				822895555,
				905185111,
				995703622,
				1095273984,
				1204801383,
				1325281521,
				1457809673,
				1603590641,
				1763949705,
				1940344675
            };
            // The index is level minus 200, capped at the table's last entry: level 205 reads
            // entry 5, and any level past the table's end reuses the last one.
            int money = moneyArr[System.Math.Min(characterBean.level - 200, moneyArr.Length - 1)];
            // The currency word in the prompt depends on GyUtils.isTw. The callback sends the same
            // LEVEL_UP command as the path for levels below 200.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T($"本次升级将花费#g{money}#k{((GyUtils.isTw) ? "枫币" : "金币")}，获得#r双倍#k能力点数，是否升级？"), (yes) =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.LEVEL_UP);
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }
    }
}
