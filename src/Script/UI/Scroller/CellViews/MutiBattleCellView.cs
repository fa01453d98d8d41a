/*
 * Shows one entry of a multi-battle record: both fighters' names, levels, HP bars and injury after
 * the fight, plus a result mark. The sign of WinTimes gives win, loss or draw. A win badge appears
 * on a side only when WinTimes reaches plus or minus BattleSystem.MaxBattleTimes. SetData stores
 * the record last so ShowBattleLog can open it in BattleJs.
 */
using UnityEngine;
using Script.Battle;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.Scene.Scroller;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
	public class MutiBattleCellView : BaseCellView
	{
		public Image playerWinTimes;
		public Text playerName;
		public Text playerLv;
		public Slider playerSlider;
		public Text playerHp;
		public Text playerHurt;
		
		public Image enemyWinTimes;
		public Text enemyName;
		public Text enemyLv;
		public Slider enemySlider;
		public Text enemyHp;
		public Text enemyHurt;
		public Text result;
		private BattleHistoryLog _data;
		public SelectRole mySelect;
		private Role _role;

		public void SetData(BattleHistoryLog data)
		{
			playerName.text = data.Player.BattleName;
			playerLv.text = data.Player.Soul.GetRenderRoleLvText();
			playerSlider.value = data.PlayerHpPer;
			playerHp.text = data.PlayerHpStr;

			enemyName.text = data.Enemy.BattleName;
			enemyLv.text = data.Enemy.Soul.GetRenderRoleLvText();
			enemySlider.value = data.EnemyHpPer;
			enemyHp.text = data.EnemyHpStr;

			// The badge needs the full count: WinTimes equal to MaxBattleTimes marks the player,
			// its negative marks the enemy, and any value in between shows neither badge.
			playerWinTimes.gameObject.SetActive(data.WinTimes==BattleSystem.MaxBattleTimes);
			enemyWinTimes.gameObject.SetActive(data.WinTimes==-BattleSystem.MaxBattleTimes);

			playerHurt.text = GetHurtText(data.PlayerAfterStatus);

			enemyHurt.text = GetHurtText(data.EnemyAfterStatus);

			// A positive WinTimes is a win, a negative one a loss, and zero a draw.
			if (data.WinTimes>0)
			{
				result.text = "<color=yellow>胜</color>";
			}else if (data.WinTimes<0)
			{
				result.text = "<color=red>负</color>";
			}else
			{
				result.text = "<color=gray>平</color>";
			}
			_data = data;
		}

		public void ShowBattleLog()
		{
			GlobalUI.Instance.BattleJs.ShowLog(_data);
		}

		private string GetHurtText(int hurtType)
		{
			string hurtText = "";
			// Any value other than the two hurt constants is shown as uninjured.
			if (hurtType == Role.HurtTypeZhong)
			{
				hurtText = "<color=red>重伤</color>";
			}
			else if (hurtType == Role.HurtTypeQing)
			{
				hurtText = "<color=yellow>轻伤</color>";
			}
			else
			{
				hurtText = "<color=gray>未受伤</color>";
			}
			return hurtText;
		}
	}
}
