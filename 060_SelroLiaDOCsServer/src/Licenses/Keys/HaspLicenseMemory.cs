/*
 * Fixed 112-byte table of 56 ushort fields marshalled with Pack = 1, arranged as 28 adjacent
 * pairs, a _net_number followed by its _net_counter, so pair k starts at byte 4k.
 */
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Server.Licenses.Keys
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
	struct HaspLicenseMemory
	{
		/// <summary>
		/// The first pair sits at offsets 0 and 2; the docs pair follows at 4 and 6.
		/// </summary>
		internal ushort T_flex_2d_net_number;
        internal ushort T_flex_2d_net_counter;
        internal ushort T_docs_net_number;
        internal ushort T_docs_net_counter;
        internal ushort T_flex_3d_net_number;
        internal ushort T_flex_3d_net_counter;
        internal ushort T_flex_lt_net_number;
        internal ushort T_flex_lt_net_counter;
        internal ushort T_flex_rt_net_number;
        internal ushort T_flex_rt_net_counter;
        internal ushort T_cam_2d_net_number;
        internal ushort T_cam_2d_net_counter;
        internal ushort T_cam_3d_net_number;
        internal ushort T_cam_3d_net_counter;
        internal ushort T_lform_net_number;
        internal ushort T_lform_net_counter;
        internal ushort T_rask_net_number;
        internal ushort T_rask_net_counter;
        internal ushort T_trac_3d_net_number;
        internal ushort T_trac_3d_net_counter;
        internal ushort T_trac_5d_net_number;
        internal ushort T_trac_5d_net_counter;
        internal ushort T_spr_net_number;
        internal ushort T_spr_net_counter;
		/// <summary>
		/// The trac_2d pair follows spr rather than the other trac pairs; its position, not its
		/// name, fixes its offset at 48.
		/// </summary>
		internal ushort T_trac_2d_net_number;
		internal ushort T_trac_2d_net_counter;
		internal ushort T_techno_net_number;
		internal ushort T_techno_net_counter;
		internal ushort T_flex_se_net_number;
		internal ushort T_flex_se_net_counter;
		internal ushort T_flex_an_net_number;
		internal ushort T_flex_an_net_counter;

		/// <summary>
		/// The geo group starts after 16 pairs, at offset 64, and its 6 pairs end at byte 87.
		/// </summary>
		internal ushort T_geo_bas_net_number;
		internal ushort T_geo_bas_net_counter;
		internal ushort T_geo_dgm_net_number;
		internal ushort T_geo_dgm_net_counter;
		internal ushort T_geo_prf_net_number;
		internal ushort T_geo_prf_net_counter;
		internal ushort T_geo_trn_net_number;
		internal ushort T_geo_trn_net_counter;
		internal ushort T_geo_vol_net_number;
		internal ushort T_geo_vol_net_counter;
		internal ushort T_geo_glg_net_number;
		internal ushort T_geo_glg_net_counter;

		/// <summary>
		/// The cae group starts at offset 88 and its 6 pairs end at byte 111, the last of the 112.
		/// </summary>
		internal ushort T_cae_prep_net_number;
		internal ushort T_cae_prep_net_counter;
		internal ushort T_cae_post_net_number;
		internal ushort T_cae_post_net_counter;
		internal ushort T_cae_stat_net_number;
		internal ushort T_cae_stat_net_counter;
		internal ushort T_cae_freg_net_number;
		internal ushort T_cae_freg_net_counter;
		internal ushort T_cae_buck_net_number;
		internal ushort T_cae_buck_net_counter;
		/// <summary>
		/// Adding a pair anywhere but the end moves every later offset and changes the total size.
		/// </summary>
		internal ushort T_cae_ther_net_number;
		internal ushort T_cae_ther_net_counter;
	};
}
