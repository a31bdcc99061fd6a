/*
 * Plays a music track by name. The loop flag is stored and defaults to true. It extends
 * BaseExpression directly and uses no script variables: the track name is fixed in the data. It
 * completes in one call.
 */
using Application;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {
    public class PlayMusicExpression : BaseExpression {
        private Str myName;
        private bool myLoop;

        #region Constructor
        public PlayMusicExpression() : base("playMusic"){}
        #endregion

        #region Class methods
        public override IManuscriptExpression create() {
            return new PlayMusicExpression();
        }

        public override IManuscriptExpression clone() {
            PlayMusicExpression clone = ( PlayMusicExpression ) base.clone();
            clone.myName = myName;
            clone.myLoop = myLoop;
            return clone;
        }

        public override void serialize ( JsonSerializer serializer ) {
            base.serialize( serializer );

            serializer.add( "name", myName );
            // Only a non-looping setting is written, because unSerialize defaults loop to true.
            if ( !myLoop ) {
                serializer.add( "loop", myLoop );
            }
        }

        public override void unSerialize ( JsonSerializer serializer ) {
            myName = serializer.getStr( "name" );
            myLoop = serializer.getBool( "loop", true );

            base.unSerialize( serializer );
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            // Each execution starts the track again, with the stored loop flag and an empty string
            // as the third argument.
            Game2.GameRegistry.playMusic( myName, myLoop, "" );
            return true;
        }
        #endregion
    }
}
