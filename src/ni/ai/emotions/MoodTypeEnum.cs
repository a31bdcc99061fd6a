/*
 * Nine moods; Neutral comes first, so it is the default value.
 */
namespace ni.ai.emotions {
  public enum MoodTypeEnum {
    Neutral,
    Exuberant,
    Dependent,
    Relaxed,
    Docile,
    Hostile,
    Anxious,
    Disdainful,
    Bored,
  }
}
