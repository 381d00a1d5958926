using UnityEngine;

/// <summary>
/// The game's sound effects, one field per clip, set on the SoundList prefab that AudioManager
/// loads when it wakes. Arrays hold variants of one sound: callers pick one at random, or index
/// them (rating_star_sfx by star count 1-3, spider_web by web count % 3, starfalls by star
/// index up to 3).
/// </summary>
public class SoundList : MonoBehaviour
{
	// Buttons and windows
	public AudioClip button_sfx;
	public AudioClip panel_in_sfx;
	public AudioClip panel_out_sfx;
	public AudioClip panel_displayscores_sfx;
	public AudioClip loading_panel_sfx;
	public AudioClip[] rating_star_sfx;

	// Tiles
	public AudioClip[] tile_connected_sfx;
	public AudioClip[] tile_fall_sfx;
	public AudioClip blink_tile_A_sfx;
	public AudioClip blink_tile_B_sfx;
	public AudioClip cinder_tile_layer_sfx;
	public AudioClip cinder_tile_remove_sfx;
	public AudioClip drop_tile_remove_sfx;
	public AudioClip match_slot_removed_sfx;
	public AudioClip soot_slot_removed_sfx;
	public AudioClip paw_tile_removed_sfx;
	public AudioClip paw_tile_spread_sfx;
	public AudioClip tarnished_tile_layer_sfx;
	public AudioClip stag_move_sfx;
	public AudioClip[] prince_move_sfx;
	public AudioClip prince_combine_sfx;
	public AudioClip spider_enter_and_move_sfx;
	public AudioClip spider_one_turn_away_sfx;
	public AudioClip[] spider_web;
	public AudioClip pumpkin_grow;
	public AudioClip pumpkin_shrink;
	public AudioClip pumpkin_sequence;
	public AudioClip[] starfalls;
	public AudioClip[] starfall_exposions;
	public AudioClip find_new_item;

	// Power-ups
	public AudioClip power_up_butterflytile_sfx;
	public AudioClip power_up_gus_sfx;
	public AudioClip power_up_jacqueline_sfx;
	public AudioClip power_up_matilda_sfx;
	public AudioClip power_up_moves_sfx;
	public AudioClip power_up_teddy_sfx;
	public AudioClip power_up_timer_sfx;
	public AudioClip power_up_wishmagictile_sfx;

	// Map, slipper and wheel
	public AudioClip dust_float;
	public AudioClip slipper_appear;
	public AudioClip slipper_spin;
	public AudioClip slipper_objective;
	public AudioClip slipper_pop;
	public AudioClip wheel_stop_on_prize;
	public AudioClip wheel_prize_explosion;
	public AudioClip wheel_show_prize;
}
