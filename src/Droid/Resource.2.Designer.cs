#pragma warning disable 1591

namespace LanvaTix.Droid {
    public partial class Resource
    {
		/// <summary>Animation resources.</summary>
		public partial class Animation
        {
			/// <summary>Animation resource "abc_fade_in"</summary>
			public const int abc_fade_in = 2130771968;
			/// <summary>Animation resource "abc_fade_out"</summary>
			public const int abc_fade_out = 2130771969;
			/// <summary>Animation resource "abc_grow_fade_in_from_bottom"</summary>
			public const int abc_grow_fade_in_from_bottom = 2130771970;
			/// <summary>Animation resource "abc_popup_enter"</summary>
			public const int abc_popup_enter = 2130771971;
			/// <summary>Animation resource "abc_popup_exit"</summary>
			public const int abc_popup_exit = 2130771972;
			/// <summary>Animation resource "abc_shrink_fade_out_from_bottom"</summary>
			public const int abc_shrink_fade_out_from_bottom = 2130771973;
			/// <summary>Animation resource "abc_slide_in_bottom"</summary>
			public const int abc_slide_in_bottom = 2130771974;
			/// <summary>Animation resource "abc_slide_in_top"</summary>
			public const int abc_slide_in_top = 2130771975;
			/// <summary>Animation resource "abc_slide_out_bottom"</summary>
			public const int abc_slide_out_bottom = 2130771976;
			/// <summary>Animation resource "abc_slide_out_top"</summary>
			public const int abc_slide_out_top = 2130771977;
			/// <summary>Animation resource "abc_tooltip_enter"</summary>
			public const int abc_tooltip_enter = 2130771978;
			/// <summary>Animation resource "abc_tooltip_exit"</summary>
			public const int abc_tooltip_exit = 2130771979;
			/// <summary>Animation resource "btn_checkbox_to_checked_box_inner_merged_animation"</summary>
			public const int btn_checkbox_to_checked_box_inner_merged_animation = 2130771980;
			/// <summary>Animation resource "btn_checkbox_to_checked_box_outer_merged_animation"</summary>
			public const int btn_checkbox_to_checked_box_outer_merged_animation = 2130771981;
			/// <summary>Animation resource "btn_checkbox_to_checked_icon_null_animation"</summary>
			public const int btn_checkbox_to_checked_icon_null_animation = 2130771982;
			/// <summary>Animation resource "btn_checkbox_to_unchecked_box_inner_merged_animation"</summary>
			public const int btn_checkbox_to_unchecked_box_inner_merged_animation = 2130771983;
			/// <summary>Animation resource "btn_checkbox_to_unchecked_check_path_merged_animation"</summary>
			public const int btn_checkbox_to_unchecked_check_path_merged_animation = 2130771984;
			/// <summary>Animation resource "btn_checkbox_to_unchecked_icon_null_animation"</summary>
			public const int btn_checkbox_to_unchecked_icon_null_animation = 2130771985;
			/// <summary>Animation resource "btn_radio_to_off_mtrl_dot_group_animation"</summary>
			public const int btn_radio_to_off_mtrl_dot_group_animation = 2130771986;
			/// <summary>Animation resource "btn_radio_to_off_mtrl_ring_outer_animation"</summary>
			public const int btn_radio_to_off_mtrl_ring_outer_animation = 2130771987;
			/// <summary>Animation resource "btn_radio_to_off_mtrl_ring_outer_path_animation"</summary>
			public const int btn_radio_to_off_mtrl_ring_outer_path_animation = 2130771988;
			/// <summary>Animation resource "btn_radio_to_on_mtrl_dot_group_animation"</summary>
			public const int btn_radio_to_on_mtrl_dot_group_animation = 2130771989;
			/// <summary>Animation resource "btn_radio_to_on_mtrl_ring_outer_animation"</summary>
			public const int btn_radio_to_on_mtrl_ring_outer_animation = 2130771990;
			/// <summary>Animation resource "btn_radio_to_on_mtrl_ring_outer_path_animation"</summary>
			public const int btn_radio_to_on_mtrl_ring_outer_path_animation = 2130771991;
			/// <summary>Animation resource "design_bottom_sheet_slide_in"</summary>
			public const int design_bottom_sheet_slide_in = 2130771992;
			/// <summary>Animation resource "design_bottom_sheet_slide_out"</summary>
			public const int design_bottom_sheet_slide_out = 2130771993;
			/// <summary>Animation resource "design_snackbar_in"</summary>
			public const int design_snackbar_in = 2130771994;
			/// <summary>Animation resource "design_snackbar_out"</summary>
			public const int design_snackbar_out = 2130771995;
			/// <summary>Animation resource "EnterFromLeft"</summary>
			public const int EnterFromLeft = 2130771996;
			/// <summary>Animation resource "EnterFromRight"</summary>
			public const int EnterFromRight = 2130771997;
			/// <summary>Animation resource "ExitToLeft"</summary>
			public const int ExitToLeft = 2130771998;
			/// <summary>Animation resource "ExitToRight"</summary>
			public const int ExitToRight = 2130771999;
			/// <summary>Animation resource "fragment_fast_out_extra_slow_in"</summary>
			public const int fragment_fast_out_extra_slow_in = 2130772000;
			/// <summary>Animation resource "linear_indeterminate_line1_head_interpolator"</summary>
			public const int linear_indeterminate_line1_head_interpolator = 2130772001;
			/// <summary>Animation resource "linear_indeterminate_line1_tail_interpolator"</summary>
			public const int linear_indeterminate_line1_tail_interpolator = 2130772002;
			/// <summary>Animation resource "linear_indeterminate_line2_head_interpolator"</summary>
			public const int linear_indeterminate_line2_head_interpolator = 2130772003;
			/// <summary>Animation resource "linear_indeterminate_line2_tail_interpolator"</summary>
			public const int linear_indeterminate_line2_tail_interpolator = 2130772004;
			/// <summary>Animation resource "m3_bottom_sheet_slide_in"</summary>
			public const int m3_bottom_sheet_slide_in = 2130772005;
			/// <summary>Animation resource "m3_bottom_sheet_slide_out"</summary>
			public const int m3_bottom_sheet_slide_out = 2130772006;
			/// <summary>Animation resource "m3_motion_fade_enter"</summary>
			public const int m3_motion_fade_enter = 2130772007;
			/// <summary>Animation resource "m3_motion_fade_exit"</summary>
			public const int m3_motion_fade_exit = 2130772008;
			/// <summary>Animation resource "m3_side_sheet_slide_in"</summary>
			public const int m3_side_sheet_slide_in = 2130772009;
			/// <summary>Animation resource "m3_side_sheet_slide_out"</summary>
			public const int m3_side_sheet_slide_out = 2130772010;
			/// <summary>Animation resource "mtrl_bottom_sheet_slide_in"</summary>
			public const int mtrl_bottom_sheet_slide_in = 2130772011;
			/// <summary>Animation resource "mtrl_bottom_sheet_slide_out"</summary>
			public const int mtrl_bottom_sheet_slide_out = 2130772012;
			/// <summary>Animation resource "mtrl_card_lowers_interpolator"</summary>
			public const int mtrl_card_lowers_interpolator = 2130772013;
			/// <summary>Animation resource "nav_default_enter_anim"</summary>
			public const int nav_default_enter_anim = 2130772014;
			/// <summary>Animation resource "nav_default_exit_anim"</summary>
			public const int nav_default_exit_anim = 2130772015;
			/// <summary>Animation resource "nav_default_pop_enter_anim"</summary>
			public const int nav_default_pop_enter_anim = 2130772016;
			/// <summary>Animation resource "nav_default_pop_exit_anim"</summary>
			public const int nav_default_pop_exit_anim = 2130772017;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		/// <summary>Animator resources.</summary>
		public partial class Animator
        {
			/// <summary>Animator resource "design_appbar_state_list_animator"</summary>
			public const int design_appbar_state_list_animator = 2130837504;
			/// <summary>Animator resource "design_fab_hide_motion_spec"</summary>
			public const int design_fab_hide_motion_spec = 2130837505;
			/// <summary>Animator resource "design_fab_show_motion_spec"</summary>
			public const int design_fab_show_motion_spec = 2130837506;
			/// <summary>Animator resource "fragment_close_enter"</summary>
			public const int fragment_close_enter = 2130837507;
			/// <summary>Animator resource "fragment_close_exit"</summary>
			public const int fragment_close_exit = 2130837508;
			/// <summary>Animator resource "fragment_fade_enter"</summary>
			public const int fragment_fade_enter = 2130837509;
			/// <summary>Animator resource "fragment_fade_exit"</summary>
			public const int fragment_fade_exit = 2130837510;
			/// <summary>Animator resource "fragment_open_enter"</summary>
			public const int fragment_open_enter = 2130837511;
			/// <summary>Animator resource "fragment_open_exit"</summary>
			public const int fragment_open_exit = 2130837512;
			/// <summary>Animator resource "m3_btn_elevated_btn_state_list_anim"</summary>
			public const int m3_btn_elevated_btn_state_list_anim = 2130837513;
			/// <summary>Animator resource "m3_btn_state_list_anim"</summary>
			public const int m3_btn_state_list_anim = 2130837514;
			/// <summary>Animator resource "m3_card_elevated_state_list_anim"</summary>
			public const int m3_card_elevated_state_list_anim = 2130837515;
			/// <summary>Animator resource "m3_card_state_list_anim"</summary>
			public const int m3_card_state_list_anim = 2130837516;
			/// <summary>Animator resource "m3_chip_state_list_anim"</summary>
			public const int m3_chip_state_list_anim = 2130837517;
			/// <summary>Animator resource "m3_elevated_chip_state_list_anim"</summary>
			public const int m3_elevated_chip_state_list_anim = 2130837518;
			/// <summary>Animator resource "m3_extended_fab_change_size_collapse_motion_spec"</summary>
			public const int m3_extended_fab_change_size_collapse_motion_spec = 2130837519;
			/// <summary>Animator resource "m3_extended_fab_change_size_expand_motion_spec"</summary>
			public const int m3_extended_fab_change_size_expand_motion_spec = 2130837520;
			/// <summary>Animator resource "m3_extended_fab_hide_motion_spec"</summary>
			public const int m3_extended_fab_hide_motion_spec = 2130837521;
			/// <summary>Animator resource "m3_extended_fab_show_motion_spec"</summary>
			public const int m3_extended_fab_show_motion_spec = 2130837522;
			/// <summary>Animator resource "m3_extended_fab_state_list_animator"</summary>
			public const int m3_extended_fab_state_list_animator = 2130837523;
			/// <summary>Animator resource "mtrl_btn_state_list_anim"</summary>
			public const int mtrl_btn_state_list_anim = 2130837524;
			/// <summary>Animator resource "mtrl_btn_unelevated_state_list_anim"</summary>
			public const int mtrl_btn_unelevated_state_list_anim = 2130837525;
			/// <summary>Animator resource "mtrl_card_state_list_anim"</summary>
			public const int mtrl_card_state_list_anim = 2130837526;
			/// <summary>Animator resource "mtrl_chip_state_list_anim"</summary>
			public const int mtrl_chip_state_list_anim = 2130837527;
			/// <summary>Animator resource "mtrl_extended_fab_change_size_collapse_motion_spec"</summary>
			public const int mtrl_extended_fab_change_size_collapse_motion_spec = 2130837528;
			/// <summary>Animator resource "mtrl_extended_fab_change_size_expand_motion_spec"</summary>
			public const int mtrl_extended_fab_change_size_expand_motion_spec = 2130837529;
			/// <summary>Animator resource "mtrl_extended_fab_hide_motion_spec"</summary>
			public const int mtrl_extended_fab_hide_motion_spec = 2130837530;
			/// <summary>Animator resource "mtrl_extended_fab_show_motion_spec"</summary>
			public const int mtrl_extended_fab_show_motion_spec = 2130837531;
			/// <summary>Animator resource "mtrl_extended_fab_state_list_animator"</summary>
			public const int mtrl_extended_fab_state_list_animator = 2130837532;
			/// <summary>Animator resource "mtrl_fab_hide_motion_spec"</summary>
			public const int mtrl_fab_hide_motion_spec = 2130837533;
			/// <summary>Animator resource "mtrl_fab_show_motion_spec"</summary>
			public const int mtrl_fab_show_motion_spec = 2130837534;
			/// <summary>Animator resource "mtrl_fab_transformation_sheet_collapse_spec"</summary>
			public const int mtrl_fab_transformation_sheet_collapse_spec = 2130837535;
			/// <summary>Animator resource "mtrl_fab_transformation_sheet_expand_spec"</summary>
			public const int mtrl_fab_transformation_sheet_expand_spec = 2130837536;
			/// <summary>Animator resource "nav_default_enter_anim"</summary>
			public const int nav_default_enter_anim = 2130837537;
			/// <summary>Animator resource "nav_default_exit_anim"</summary>
			public const int nav_default_exit_anim = 2130837538;
			/// <summary>Animator resource "nav_default_pop_enter_anim"</summary>
			public const int nav_default_pop_enter_anim = 2130837539;
			/// <summary>Animator resource "nav_default_pop_exit_anim"</summary>
			public const int nav_default_pop_exit_anim = 2130837540;
			
			static Animator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animator() {
			}
		}
	}
}
#pragma warning restore 1591
