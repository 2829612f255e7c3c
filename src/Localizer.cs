/*
 * Gives the plugin's menu and log text in English or Vietnamese. Each key maps to a pair of
 * strings, and the Language config entry picks which one is used. Format fills in arguments, and
 * PersonaName maps a Personality to its label.
 */
using System.Collections.Generic;

namespace AutoLegacy
{
    internal static class Localizer
    {
        /// <summary>
        /// Each value is {English, Vietnamese}; Translate reads index 1 for VI and index 0
        /// otherwise, so every array needs both entries.
        /// </summary>
        private static readonly Dictionary<string, string[]> Strings = new Dictionary<string, string[]>
        {
            { "aquarium",     new string[]{" AQUARIUM (full auto)", " BỂ CÁ (tự chơi hoàn toàn)"} },
            { "autoheal",     new string[]{" Auto heal", " Tự chữa bệnh"} },
            { "automarry",    new string[]{" Auto marry", " Tự cưới vợ"} },
            { "tripped",      new string[]{" (OFF after errors)", " (TẮT do lỗi)"} },
            { "persona",      new string[]{"Personality: ", "Tính cách: "} },
            { "p_bal",        new string[]{"Balanced", "Cân bằng"} },
            { "p_off",        new string[]{"Official", "Quyền thần"} },
            { "p_mer",        new string[]{"Merchant", "Thương gia"} },
            { "p_dyn",        new string[]{"Dynasty", "Khai chi tán diệp"} },
            { "hint",         new string[]{"Aquarium ON: time keeps flowing, popups are answered, modules act monthly. Every decision lands below.",
                                           "Bật BỂ CÁ: thời gian tự chạy, popup tự được xử lý, các module hành động mỗi tháng. Mọi quyết định ghi bên dưới."} },
            { "log_head",     new string[]{"Decision log ({0})", "Sổ quyết định ({0})"} },
            { "log_empty",    new string[]{"Nothing yet - load a save, enable Aquarium, let time run.", "Chưa có gì - vào save, bật Bể cá và để thời gian chạy."} },
            { "resumed_time", new string[]{"Resumed game time.", "Đã mở lại dòng thời gian."} },
            { "closed_panel", new string[]{"Closed blocking popup {0}.", "Đã đóng popup chặn thời gian: {0}."} },
            { "event_kept",   new string[]{"(event stays on the map for later)", "(sự kiện vẫn nằm trên bản đồ, xử lý sau)"} },
            { "unknown_panel",new string[]{"Unknown open panels: ", "Panel lạ đang mở: "} },
            { "module_off",   new string[]{"Module '{0}' disabled for this session after repeated errors.", "Module '{0}' tạm tắt phiên này do lỗi lặp lại."} },
            { "healed",       new string[]{"Hired a doctor for {0} ({1}) - paid {2}.", "Đã mời thần y chữa cho {0} (bệnh: {1}) - tốn {2} lượng."} },
            { "heal_fail",    new string[]{"Could not cure {0} (state unchanged).", "Không chữa được cho {0} (trạng thái không đổi)."} },
            { "married",      new string[]{"Married {0} to {1} (bride price {2}).", "Đã cưới {1} về cho {0} (sính lễ {2} lượng)."} },
            { "marry_fail",   new string[]{"Marriage {0} + {1} did not complete.", "Cưới {1} cho {0} không thành."} },
            { "census",       new string[]{"Year {0}: {1} members, {2} spouses, {3} coins, {4} events pending.",
                                           "Năm {0}: {1} tộc nhân, {2} thê thiếp, {3} lượng, {4} sự kiện đang chờ."} },
            { "aq_on",        new string[]{"AQUARIUM ON - the clan now lives on its own.", "BẬT BỂ CÁ - gia tộc bắt đầu tự sống."} },
            { "aq_off",       new string[]{"Aquarium off - you are in control again.", "Tắt bể cá - bạn cầm lái trở lại."} }
        };

        internal static string Translate(string key)
        {
            string[] row;
            // An unknown key comes back unchanged, so a missing entry shows its key instead of
            // throwing.
            if (!Strings.TryGetValue(key, out row)) return key;
            // VI is also used when Language is still null, that is before Awake has bound the
            // config.
            return (AutoLegacyPlugin.Language == null || AutoLegacyPlugin.Language.Value == Lang.VI) ? row[1] : row[0];
        }

        internal static string Format(string key, params object[] args)
        {
            // If the arguments don't fit the placeholders, the unformatted text is returned
            // instead of throwing.
            try { return string.Format(Translate(key), args); }
            catch { return Translate(key); }
        }

        internal static string PersonaName(Personality p)
        {
            switch (p)
            {
                case Personality.Official: return Translate("p_off");
                case Personality.Merchant: return Translate("p_mer");
                case Personality.Dynasty:  return Translate("p_dyn");
                // Balanced and any value outside the enum both get the Balanced label.
                default: return Translate("p_bal");
            }
        }
    }
}
