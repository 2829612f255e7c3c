// Stand-in for the game's own classes: the runtime data that a loaded save fills (Mainload), the
// game calls that cure, marry and pay (FormulaData), its monthly tick (MainUpdate) and the three
// popups that block game time. Member rows are lists of fields, and a field may hold "|"-joined
// tokens. A Member_now row keeps its info (name = token 0, gender = token 4, spouse = token 9) in
// field 4 and its age in field 6; a Member_qu or Member_other row keeps them in fields 2 and 3.
// The state of a member, an id or "id@time", is field 15 of either kind.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Mainload
{
    public static List<List<string>> Member_now = new List<List<string>>();
    public static List<List<string>> Member_qu = new List<List<string>>();
    public static List<List<List<string>>> Member_other = new List<List<List<string>>>();
    // Rows of { id, name }.
    public static List<List<string>> AllMemberState = new List<List<string>>();
    public static List<List<string>> Event_now = new List<List<string>>();
    // Index 1 is the adult age.
    public static List<int> OldFenjie = new List<int>();
    // { year, month }
    public static List<int> Time_now = new List<int>();
    public static bool isTimeGoDay, isShowPanel;
    public static string CunDangIndex_now;
}

public static class FormulaData
{
    // The clan's coins; the host sets them when it loads a save.
    public static long Coins;

    // Sets the state of member index of class 0 (Member_now) or 1 (Member_qu).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void MemberDataChangeForState(int state, int arg1, int arg2, int memberClass, int index)
    {
        (memberClass == 0 ? Mainload.Member_now : Mainload.Member_qu)[index][15] = state.ToString();
    }

    public static void ChangeCoins(int amount) { Coins += amount; }

    public static long GetCoinsNum() { return Coins; }

    // Marries man manIndex of Member_now to woman womanIndex of clan Member_other[clan]: each
    // spouse's name goes into the other's info, a copy of her row joins Member_qu and the bride
    // price is paid.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void MemberMarry_act(int arg0, int manIndex, int clan, int womanIndex, int arg4, string arg5, int bridePrice, bool arg7)
    {
        List<string> man = Mainload.Member_now[manIndex];
        List<string> woman = Mainload.Member_other[clan][womanIndex];
        string manName = man[4].Split('|')[0];
        man[4] = WithToken(man[4], 9, woman[2].Split('|')[0]);
        woman[2] = WithToken(woman[2], 9, manName);
        Mainload.Member_qu.Add(new List<string>(woman));
        ChangeCoins(-bridePrice);
    }

    private static string WithToken(string field, int i, string value)
    {
        List<string> tokens = new List<string>(field.Split('|'));
        while (tokens.Count <= i) tokens.Add("");
        tokens[i] = value;
        return string.Join("|", tokens);
    }
}

public class MainUpdate : MonoBehaviour
{
    // Moves the game on a month; month 12 goes to month 1 of the next year.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateMonth()
    {
        List<int> t = Mainload.Time_now;
        if (t[1] == 12) { t[0]++; t[1] = 1; }
        else t[1]++;
    }
}

// The popups that stop game time while they are open.
public abstract class BlockingPanel : MonoBehaviour
{
    public void CloseBT()
    {
        enabled = false;
        Mainload.isShowPanel = false;
    }
}

public class EventTipInfoPanel : BlockingPanel { }
public class EventGInfoPanel : BlockingPanel { }
public class BigEventPanel : BlockingPanel { }
