/*
 * Declares callback contracts for ad loading and replay. Each listener receives either an error
 * code with a message, or the loaded ads.
 */
using System;

namespace ByteDance.Union
{
	public interface INativeAdListener
	{
		void OnError(int code, string message);

		void OnNativeAdLoad(NativeAd[] ads);
	}

	public interface IInteractionAdListener
	{
		void OnError(int code, string message);

		void OnInteractionAdLoad(InteractionAd ad);
	}
	
	public interface IRewardAdPlayAgainController
	{
		/// <summary>
		/// 返回下一次再看一次的条件
		/// </summary>
		/// <param name="nextPlayAgainCount">第几次再看一次，从1开始</param>
		void GetPlayAgainCondition(int nextPlayAgainCount, Action<PlayAgainCallbackBean> callback);
	}
}
