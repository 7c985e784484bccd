/*
 * Gives a character personal info, either generated at random (optionally with an occupation and
 * gender) or taken from existing info. ChooseVoice picks a random voice whose tags match the
 * character's gender and patient or staff role. GetGenderSpecificSoundEvent reads both the gender
 * and the chosen voice, so ChooseVoice or preset info must supply a voice first. SetName also
 * marks the name as player-chosen when it changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class CharacterPersonalInfoComponent : GLib.Component
    {
        public CharacterPersonalInfo m_personalInfo;

        public CharacterPersonalInfoComponent(GLib.Entity parent)
            : base(parent)
        {
            m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo(null, null);
        }

        public CharacterPersonalInfoComponent(GLib.Entity parent, string occupation, string gender)
            : base(parent)
        {
            m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo(occupation, gender);
        }

        public CharacterPersonalInfoComponent(GLib.Entity parent, CharacterPersonalInfo personalInfo)
            : base(parent)
        {
            m_personalInfo = personalInfo;
        }

        public void ChooseVoice(bool patient)
        {
            List<GameDBVoice> suitableVoices = new List<GameDBVoice>();
            foreach (GameDBVoice voice in Database.Instance.GetEntries<GameDBVoice>())
            {
                // Any gender other than the GENDER_FEMALE entry falls through to voices tagged
                // "male".
                if (m_personalInfo.m_gender == Database.Instance.GetEntry<GameDBGender>("GENDER_FEMALE"))
                {
                    if (voice.HasTag("female"))
                    {
                        // && binds tighter than ||, so a patient needs the "patient" tag and staff
                        // need the "staff" tag; a voice with both tags qualifies for either.
                        if(patient && voice.HasTag("patient") || !patient && voice.HasTag("staff"))
                        {
                            suitableVoices.Add(voice);
                        }
                    }
                }
                else
                {
                    if (voice.HasTag("male"))
                    {
                        if (patient && voice.HasTag("patient") || !patient && voice.HasTag("staff"))
                        {
                            suitableVoices.Add(voice);
                        }
                    }
                }
            }

            // The integer overload of Random.Range excludes its upper bound, so the index runs
            // from 0 to Count - 1.
            m_personalInfo.m_voice = suitableVoices[UnityEngine.Random.Range(0, suitableVoices.Count)];
        }

        public override object GetPersistentData()
        {
            return m_personalInfo;
        }

        public override void Update(float deltaTime)
        {
        }

        public string GetGenderSpecificSoundEvent(string soundEvent)
        {
            // Appends the gender suffix and then the voice suffix to the base event name, in that
            // order.
            return soundEvent + m_personalInfo.m_gender.Entry.SoundEventSuffix + m_personalInfo.m_voice.Entry.SoundEventSuffix;
        }

        public void SetName(string firstName, string lastName)
        {
            // The flag is only set, never cleared here, so once true it stays true even if the old
            // name is restored.
            if(!firstName.Equals(m_personalInfo.m_firstName) || !lastName.Equals(m_personalInfo.m_lastName))
            {
                m_personalInfo.m_namedByPlayer = true;
            }
            m_personalInfo.m_firstName = firstName;
            m_personalInfo.m_lastName = lastName;
        }
    }
}
