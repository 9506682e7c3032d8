/*
 * Validates stored settings by key and provides parsing and clamped scaling for the patches.
 * Options.Valid rejects unknown keys, non-finite values and toggles other than 0 or 1; ScaleInt
 * and ScaleFloat keep results within their type's range.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.Linq;
namespace StormControl {
public static class Options {
    public static bool Toggle(string key) => key.StartsWith("no")||key.StartsWith("lock")||key=="instantBuild"||key=="stayTrader";
    public static bool Valid(string key,double value) {
        if(!Numbers.Finite(value)) return false; if(Toggle(key)) return value==0||value==1;
        switch(key) {
            case "resolveBonus":case "resolveFloor": return value>=-1000&&value<=1000;
            case "housing": return value>=0&&value<=1000&&value==Math.Truncate(value);
            case "waterCapacity": return value>=1&&value<=10000;
            case "constructionCost": return value>=0&&value<=1000;
            case "buyPrice":case "sellPrice": return value>=.001&&value<=100000;
            case "productionAmount":case "fuelConsumption":case "routeCost": return value>=0&&value<=float.MaxValue;
            case "productionSpeed":case "constructionSpeed":case "moveSpeed":case "carry":case "routeSpeed":case "traderInterval":case "newcomersInterval":case "sacrificeConsumption":case "eventSpeed": return value>=.01&&value<=float.MaxValue;
        } return false;
    }
}
public static class Numbers {
    public static bool Finite(double n)=>!double.IsNaN(n)&&!double.IsInfinity(n);
    public static double Parse(string text,double min,double max,bool integer=false) {
        // Invariant culture means the decimal separator is '.'; a failure throws ArgumentException
        // whose message states the allowed range.
        if(!double.TryParse(text.Trim(),NumberStyles.Float,CultureInfo.InvariantCulture,out double n)||!Finite(n)||n<min||n>max||(integer&&n!=Math.Truncate(n))) throw new ArgumentException($"请输入 {min}～{max} 范围内的"+(integer?"整数。":"有限数字。"));
        return n;
    }
    /// <summary>
    /// Rounds ties to even and clamps to 0..int.MaxValue; e.g. 7 times 1.5 is 10.5 and gives 10.
    /// </summary>
    public static int ScaleInt(int value,double factor)=>(int)Math.Max(0,Math.Min(int.MaxValue,Math.Round(value*factor)));
    /// <summary>
    /// Clamping keeps a huge factor from producing infinity.
    /// </summary>
    public static float ScaleFloat(float value,double factor)=>(float)Math.Max(float.MinValue,Math.Min(float.MaxValue,value*factor));
}
}
