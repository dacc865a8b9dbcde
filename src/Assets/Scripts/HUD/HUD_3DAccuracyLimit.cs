using UnityEngine;

public sealed class HUD_3DAccuracyLimit : HUD_3DTextBase
{
    // Values that control this HUD Display
    public int shotsFired;
    public int shotsHit;
    public float shotAccuracy;

    public float minimumAccuracy;

    int updateHUDinXFrames = 0;

	public void SetShotInfo (int Fired, int Hit)
	{
		shotsFired = Fired ;
		shotsHit = Hit ;

		// Get the latest info from mission manager
        minimumAccuracy = MissionManager.MinAccuracyRequired ;

		// From the two info, determine the percent and display it
		if (shotsFired == 0)
        {   
            // If not shots fired, then assume accuracy is %100 to avoid bad values
            setshotAccuracy(1.0f) ;
        }else
        {   
            // Casting to float avoids integer division, so 3 hits from 4 shots gives 0.75 rather
            // than 0.
            setshotAccuracy((float)shotsHit/shotsFired) ;
        }
	}

    public void setshotAccuracy(float accuracy)
    {
        shotAccuracy = accuracy ;
        // shotAccuracy is a 0–1 fraction and the cast truncates, so 0.679 shows as "67%".
        textString =  string.Format("{0}%", (int)(shotAccuracy*100));
    }

    public override void Update()
    {
        int shotsfired = WeaponStatManager.Global_GetProjectilesFired(Weapon.OwnerType.PlayerHuman);
        int shotshit = WeaponStatManager.Global_GetShotsHit(Weapon.OwnerType.PlayerHuman);

        if (IsShowing)
        {
            // Do Frame Countdown to update
            if (updateHUDinXFrames > 0)
            {
                updateHUDinXFrames--;
                if (updateHUDinXFrames <= 0)
                {
                    // Set Text
                    SetShotInfo(shotsfired, shotshit);

                    // If below minimal accuracy, highlight it.
                    lowValue = (shotAccuracy < minimumAccuracy / 100.0f);
                    // minimumAccuracy is a percent and shotAccuracy is a fraction, so the
                    // comparison above divides by 100.
                    TextUpdate();
                }
            }
            else
            {
                if (shotsFired != shotsfired || shotsHit != shotshit)
                {   // If shot info is different to this HUD, do a refresh one or two frames later
                    // Changes are not re-checked during the countdown, so SetShotInfo picks up any
                    // later shots when it fires.
                    updateHUDinXFrames = 2;
                }
            }
        }
    }


}
