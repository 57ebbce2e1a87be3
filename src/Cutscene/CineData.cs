/*
 * Maps each cutscene id to its JSON text and lists every asset name those cutscenes refer to. Json
 * is a lookup on the exact id string. Every entry in Ids matches a case in that switch, so a
 * caller can loop over Ids and pass each one to Json. Sprites and Sounds are flat name lists that
 * record nothing about which cutscene uses which asset; only the "<cutscene id>." prefix on
 * per-cutscene sprite keys ties a sprite to its cutscene, while "_shared/" keys may belong to
 * several. Adding a cutscene needs a new case in Json and the same id in Ids, since nothing checks
 * the two against each other.
 */
namespace StandverseCards.Cutscene
{
    // Registry of the cutscene assets: the JSON per cutscene id (Json_<id> constants
    // are declared in the other part of this class), the ids, and every sprite key
    // and sound name the cutscenes use.
    internal static partial class CineData
    {
        /// <summary>
        /// A C# switch on a string uses ordinal, case-sensitive equality, so only the exact
        /// lowercase ids match. For example, "sv_za_warudo" returns Json_sv_za_warudo, but
        /// "SV_ZA_WARUDO" or "sv_za_warudo " (with a trailing space) falls to default and returns
        /// null. A null id also reaches default and returns null rather than throwing, so callers
        /// need only one null check to cover unknown, misspelled and missing ids.
        /// </summary>
        internal static string Json(string id) { switch (id) { case "sv_golden_spin": return Json_sv_golden_spin; case "sv_road_roller": return Json_sv_road_roller; case "sv_rush_clash": return Json_sv_rush_clash; case "sv_ult_king_crimson": return Json_sv_ult_king_crimson; case "sv_za_warudo": return Json_sv_za_warudo; default: return null; } } // null = unknown id

        // Maintained in lockstep with Json
        internal static readonly string[] Ids = new string[] { "sv_golden_spin", "sv_road_roller", "sv_rush_clash", "sv_ult_king_crimson", "sv_za_warudo" };

        // All namespaced sprite keys used by any cutscene JSON: "<cutscene id>.<name>" or "_shared/<name>".
        internal static readonly string[] Sprites = new string[] { "sv_golden_spin.horse_0", "sv_golden_spin.horse_1", "sv_golden_spin.horse_2", "sv_golden_spin.horse_3", "sv_golden_spin.horse_4", "sv_golden_spin.horse_5", "sv_golden_spin.nail_spin", "sv_golden_spin.pn_johnny_bust_c", "sv_golden_spin.pn_johnny_bust_k", "sv_golden_spin.pn_johnny_bust_p", "sv_golden_spin.pn_johnny_eyes_c", "sv_golden_spin.pn_johnny_eyes_k", "sv_golden_spin.pn_johnny_eyes_p", "sv_golden_spin.pn_johnny_hand_c", "sv_golden_spin.pn_johnny_hand_k", "sv_golden_spin.pn_johnny_hand_p", "sv_golden_spin.rect_b1", "sv_golden_spin.rect_b2", "sv_golden_spin.rect_b3", "sv_golden_spin.rect_b4", "sv_golden_spin.rect_b5", "sv_golden_spin.rect_b6", "sv_golden_spin.tusk4", "sv_road_roller.roller_0", "sv_road_roller.roller_1", "sv_road_roller.roller_2", "sv_ult_king_crimson.band_face", "sv_ult_king_crimson.gogogo", "sv_ult_king_crimson.void", "_shared/band_lines", "_shared/br_1", "_shared/br_4", "_shared/br_A", "_shared/br_C", "_shared/br_D", "_shared/br_E", "_shared/br_F", "_shared/br_G", "_shared/br_H", "_shared/br_I", "_shared/br_K", "_shared/br_L", "_shared/br_M", "_shared/br_N", "_shared/br_O", "_shared/br_P", "_shared/br_R", "_shared/br_S", "_shared/br_T", "_shared/br_U", "_shared/br_V", "_shared/br_W", "_shared/br_Y", "_shared/br_bang", "_shared/br_h_da", "_shared/br_j_dash", "_shared/br_j_do", "_shared/br_j_go", "_shared/br_j_n", "_shared/br_j_nk", "_shared/br_j_ra", "_shared/br_j_ro", "_shared/br_j_ru", "_shared/br_j_so", "_shared/br_j_tsu", "_shared/br_j_wa", "_shared/br_j_za", "_shared/br_k_da", "_shared/br_k_mu", "_shared/g_dododo", "_shared/g_gogogo", "_shared/g_muda", "_shared/g_ora", "_shared/pn_clock_c", "_shared/pn_clock_hand_k", "_shared/pn_clock_k", "_shared/pn_clock_p", "_shared/pn_dio_eyes_c", "_shared/pn_dio_eyes_k", "_shared/pn_dio_eyes_p", "_shared/pn_dio_mouth_c", "_shared/pn_dio_mouth_k", "_shared/pn_dio_mouth_p", "_shared/pn_dio_shout_c", "_shared/pn_dio_shout_k", "_shared/pn_dio_shout_p", "_shared/pn_dioh_eyes_c", "_shared/pn_dioh_eyes_k", "_shared/pn_dioh_eyes_p", "_shared/pn_dioh_shout_c", "_shared/pn_dioh_shout_k", "_shared/pn_dioh_shout_p", "_shared/pn_jo_bust_c", "_shared/pn_jo_bust_k", "_shared/pn_jo_bust_p", "_shared/pn_jo_eyes_c", "_shared/pn_jo_eyes_k", "_shared/pn_jo_eyes_p", "_shared/pn_roller_c", "_shared/pn_roller_k", "_shared/pn_roller_p", "_shared/pn_sp_bust_c", "_shared/pn_sp_bust_k", "_shared/pn_sp_bust_p", "_shared/pn_sp_eyes_c", "_shared/pn_sp_eyes_k", "_shared/pn_sp_eyes_p", "_shared/pn_toneg_k", "_shared/pn_tw_bust_c", "_shared/pn_tw_bust_k", "_shared/pn_tw_bust_p", "_shared/pn_tw_eyes_c", "_shared/pn_tw_eyes_k", "_shared/pn_tw_eyes_p", "_shared/pn_twfists_c", "_shared/pn_twfists_k", "_shared/pn_twfists_p", "_shared/pn_twh_bust_c", "_shared/pn_twh_bust_k", "_shared/pn_twh_bust_p", "_shared/pn_twh_eyes_c", "_shared/pn_twh_eyes_k", "_shared/pn_twh_eyes_p", "_shared/sp_rush_band", "_shared/spiral", "_shared/tw_rush_band" };

        // All sound names used by any cutscene JSON
        internal static readonly string[] Sounds = new string[] { "cw_burst", "cw_clash", "cw_fall", "cw_glint", "cw_muda", "cw_slam", "cw_steam", "cw_tick", "cw_whoosh", "gs_gallop", "gs_lock", "mg_impact", "mg_slam", "mg_stamp", "oh_nail", "sc_ora", "sc_resume", "sc_stop", "svult_chop", "svult_crack", "svult_hit", "svult_void" };
    }
}
