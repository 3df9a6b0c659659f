/*
 * Carries the coin stream controller and endless track controller given to the constructor;
 * outside code can read them but not replace them.
 */
using UnityEngine;

public class MiderelTrackServiceProvider : TrackServiceProvider
{
    public MiderelTrackServiceProvider(CoinStreamController pCoinStreamController, EndlessTrackController pEndlessTrackController)
	{
		this.coinStreamController = pCoinStreamController;
        this.endlessTrackController = pEndlessTrackController;
	}

    public CoinStreamController coinStreamController { get; private set; }
    public EndlessTrackController endlessTrackController { get; private set; }
}
