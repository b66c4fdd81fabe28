/*
 * Holds one tuning value for each bot skill level from 1 to 3; any other level gives 0.
 */
using System;

[Serializable]
public class BotValue
{
    public float value1;
    public float value2;
    public float value3;

    public float ValueForSkill(int botSkill)
    {
        switch (botSkill)
        {
            case 1: return value1;
            case 2: return value2;
            case 3: return value3;
        }

        return 0f;
    }
}
