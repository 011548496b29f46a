// Vertex stage of the model effect. Parameters come in the constant buffer NormalMap, one
// vec4 slot each: World 0-3, View 4-7, Projection 8-11, LightPosition 12, LightColor 13,
// AmbientLightColor 14, Shininess 15, SpecularPower 16, OutAlpha 17.
uniform vec4 NormalMap[18];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec3 vs_v1;
attribute vec2 vs_v2;
varying vec3 viewPosition;
varying vec3 viewNormal;
varying vec3 viewLight;
varying vec2 texCoord;

void main()
{
    mat4 world = mat4(NormalMap[0], NormalMap[1], NormalMap[2], NormalMap[3]);
    mat4 view = mat4(NormalMap[4], NormalMap[5], NormalMap[6], NormalMap[7]);
    mat4 projection = mat4(NormalMap[8], NormalMap[9], NormalMap[10], NormalMap[11]);

    // Lighting is worked out in view space, where the eye is at the origin.
    vec4 position = vec4(vs_v0.xyz, 1.0) * world * view;
    viewPosition = position.xyz;
    viewNormal = (vec4(vs_v1, 0.0) * world * view).xyz;
    viewLight = (vec4(NormalMap[12].xyz, 1.0) * view).xyz;
    texCoord = vs_v2;

    gl_Position = position * projection;
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
