using GLib;
using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
	using UnityEditor;
#endif


public class AnimationUsageChecker
{
	public static string[] HARDCODED_ANIMS = 
	{
		"sit_idle_hold_phone",
		"sit_read_idle",
		"sit_doc_recommendation_idle",
		"sit_relax_pc_in",
		"sit_relax_pc_idle",
		"sit_relax_pc_out",
		"chest_compressions_in",
		"chest_compressions_idle",
		"chest_compressions_out",
		"collapse_support_in",
		"collapse_support_idle",
		"collapse_support_out",
		"stand_doc_give_receipt", 
		"stand_take_from_fridge",
		"stand_concussion_testing",
		"stand_look_idle",
		"stand_xray_control_out",
		"stand_idle",
		"stand_use_in",
		"stand_use_idle",
		"stand_glassware_use_idle",
		"stand_mop",
		"wash_out",
		"hanging",
		"lie_bed_idle",
		"lie_bed_idle_head",
		"lie_bed_idle_head_respirator",
		"lie_bed_idle_head_oxygen",
		"lie_stretcher_idle",
		"lie_stretcher_idle_head",
		"lie_op_table_idle",
		"lie_op_table_oxygen",
		"lie_op_table_head",
		"lie_op_table_head_respirator",
		"lie_collapsed_idle",
		"pass_item_side_right",
		"pass_item_side_left",
		"pass_item_diagonally_right",
		"pass_item_diagonally_left",
		"pass_equipment_side_right",
		"pass_equipment_side_left",
		"pass_equipment_diagonally_right",
		"pass_equipment_diagonally_left",
		"take_item_side_right",
		"take_item_side_left",
		"take_item_diagonally_left",
		"take_item_diagonally_right", 
		"surgery_chest_in",
		"surgery_chest_idle",
		"surgery_chest_out",
		"surgery_assistant_chest_in",
		"surgery_assistant_chest_idle",
		"surgery_assistant_chest_out",
		"cover_patient",
		"stand_idle_surgery"
	};
	
	public static List<string> FindUnusedAnimations()
	{
        List<string> unusedAnimations = new List<string>();

        foreach (GameDBAnimationSet animationSet in Database.Instance.GetEntries<GameDBAnimatedModel8DirController>()[0].AnimationSets)
		{
            bool foundAccess = false;

            // Check in examinations.
            foreach (GameDBExamination examination in Database.Instance.GetEntries<GameDBExamination>())
            {	
				// Sitting
                if (examination.Procedure.AnimationSetupSitting != null)
                {
                    if (examination.Procedure.AnimationSetupSitting.AnimationNameIdle == animationSet.Name ||
                        examination.Procedure.AnimationSetupSitting.AnimationNameIn == animationSet.Name ||
                        examination.Procedure.AnimationSetupSitting.AnimationNameOut == animationSet.Name)
                    {
                        foundAccess = true;
                        break;
                    }
                }
				// Lying
                if (examination.Procedure.AnimationSetupLying != null)
                {
                    if (examination.Procedure.AnimationSetupLying.AnimationNameIdle == animationSet.Name ||
                        examination.Procedure.AnimationSetupLying.AnimationNameIn == animationSet.Name ||
                        examination.Procedure.AnimationSetupLying.AnimationNameOut == animationSet.Name)
                    {
                        foundAccess = true;
                        break;
                    }
                }
            }

            // Check in treatments.
            foreach (GameDBTreatment treatment in Database.Instance.GetEntries<GameDBTreatment>())
            {
				// Sitting
                if (treatment.Procedure.AnimationSetupSitting != null)
                {
                    if (treatment.Procedure.AnimationSetupSitting.AnimationNameIdle == animationSet.Name ||
                        treatment.Procedure.AnimationSetupSitting.AnimationNameIn == animationSet.Name ||
                        treatment.Procedure.AnimationSetupSitting.AnimationNameOut == animationSet.Name)
                    {
                        foundAccess = true;
                        break;
                    }
                }

				// Lying
                if (treatment.Procedure.AnimationSetupLying != null)
                {
                    if (treatment.Procedure.AnimationSetupLying.AnimationNameIdle == animationSet.Name ||
                        treatment.Procedure.AnimationSetupLying.AnimationNameIn == animationSet.Name ||
                        treatment.Procedure.AnimationSetupLying.AnimationNameOut == animationSet.Name)
                    {
                        foundAccess = true;
                        break;
                    }
                }
            }

			// Check in objects.
			foreach (GameDBObject objectType in Database.Instance.GetEntries<GameDBObject>())
			{
				// Use Animations
				if (objectType.DefaultUseAnimations != null)
				{
					foreach (string anim in objectType.DefaultUseAnimations)
					{
						if (anim == animationSet.Name)
						{
							foundAccess = true;
							break;
						}
					}
				}
				
				// Use Start Animations
				if (objectType.DefaultUseStartAnimations != null)
				{
					foreach (string anim in objectType.DefaultUseStartAnimations)
					{
						if (anim == animationSet.Name)
						{
							foundAccess = true;
							break;
						}
					}
				}
				
				// Use End Animations
				if (objectType.DefaultUseEndAnimations != null)
				{
					foreach (string anim in objectType.DefaultUseEndAnimations)
					{
						if (anim == animationSet.Name)
						{
							foundAccess = true;
							break;
						}
					}
				}

				if (foundAccess)
					break;
			}

            // Check in medical conditions.
            List<string> walkSuffixes = new List<string>();
            walkSuffixes.Add("walk_push_stretcher");
            walkSuffixes.Add("walk_fast_push_stretcher");
            walkSuffixes.Add("walk_push_cart");
            walkSuffixes.Add("walk");
            walkSuffixes.Add("walk_sick");
            walkSuffixes.Add("walk_limp");
			walkSuffixes.Add("walk_hold_phone");
            walkSuffixes.Add("run");
            walkSuffixes.Add("sit_in_sick");
            walkSuffixes.Add("sit_idle_sick");
			walkSuffixes.Add("sit_exam_bed_in_ac");

            foreach (GameDBMedicalCondition condition in Database.Instance.GetEntries<GameDBMedicalCondition>())
            {
                if(!string.IsNullOrEmpty(condition.WalkAnimSuffix))
                    walkSuffixes.Add("walk_" + condition.WalkAnimSuffix);
            }

            if (walkSuffixes.Contains(animationSet.Name))
                foundAccess = true;

            // Hardcoded in code.
            if (Array.IndexOf(HARDCODED_ANIMS, animationSet.Name) != -1)
                foundAccess = true;

            if (!foundAccess)
            {
                unusedAnimations.Add(animationSet.Name);
            }
        }

        return unusedAnimations;
    }
}
