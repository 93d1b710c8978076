/*
 * Creates an Indigo context, builds a one-model scene from a mesh, two materials, camera, sun-sky
 * background, tonemapping and render settings, and writes the scene XML plus a separate mesh file
 * beside it before running the renderer's lifecycle calls. Every wrapper object is owned by a
 * nested using block, so disposal runs in reverse order of creation: renderer first, then model,
 * then the scene parts, and the context last.
 */
using System;
using System.IO;
using Indigo;

namespace Indigo.Example
{
    // Builds a small scene, writes it out and hands it to the renderer.
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A relative argument resolves against the working directory, and with no argument
            // scene.xml there is used. The mesh file takes the scene's name, so /tmp/a.xml gives
            // /tmp/a.mesh.xml.
            string scene_path = Path.GetFullPath(args.Length > 0 ? args[0] : "scene.xml");
            string mesh_path = Path.ChangeExtension(scene_path, ".mesh.xml");

            using (var context = new Context())
            {
                // DllPath is set before Initialize. The result is printed but not checked; the
                // tests expect 0 from a fresh context.
                context.DllPath = API.AssemblyDirectory;
                Console.WriteLine("Initialize() returned " + context.Initialize());

                using (var mesh = new Mesh("box_side"))
                using (var default_material = Material.CreateDefault())
                using (var red = Material.CreateDiffuse("red", 0.9, 0.1, 0.1))
                using (var camera = new Camera())
                using (var background = Background.CreateSunSky(0.3, 0.4, 1.0, "captured-simulation"))
                using (var tonemapping = new Tonemapping())
                using (var settings = new RenderSettings())
                using (var scene = new Scene())
                {
                    // Six vertices lie in the z = 0 plane: indices 0 to 3 form the unit square,
                    // and 4 and 5 extend it to x = 2.
                    mesh.Vertices = new[] { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 1, 0), new Vec3(2, 0, 0), new Vec3(2, 1, 0) };
                    mesh.TextureCoordinates = new[] { new Vec2(0, 0), new Vec2(1, 0), new Vec2(1, 1), new Vec2(0, 1) };
                    // Each face lists vertex indices, then uv indices, then a material id. The two
                    // triangles split the unit square and use id 0, and the quad covers vertices
                    // 1, 4, 5, 2 with id 1.
                    mesh.Faces = new Face[] { new Triangle(0, 1, 2, 0, 1, 2, 0), new Triangle(0, 2, 3, 0, 2, 3, 0), new Quad(1, 4, 5, 2, 0, 1, 2, 3, 1) };
                    // Default and red are registered in this order, matching the model's material
                    // array below.
                    mesh.AddUsedMaterial(default_material.Name);
                    mesh.AddUsedMaterial(red.Name);
                    mesh.NormalSmoothing = true;
                    mesh.Build();

                    using (var model = new Model("box_side_model", mesh))
                    {
                        model.Transform(new RotationMatrix(), new Vec3(0, 0, 0.5f));
                        model.SetMaterials(new[] { default_material, red });

                        camera.Position = new Vec3(0, -5, 1);
                        camera.Forward = new Vec3(0, 1, 0);
                        camera.Up = new Vec3(0, 0, 1);
                        camera.Aperature = 8;

                        tonemapping.Type = Tonemapping.TonemappingType.Reinhard;
                        settings.Width = 640;
                        settings.Height = 480;
                        settings.HaltSamplesPerPixel = 64;

                        scene.Add(mesh);
                        scene.Add(default_material);
                        scene.Add(red);
                        scene.Add(model);
                        scene.Add(camera);
                        scene.Add(background);
                        scene.Add(tonemapping);
                        scene.Add(settings);
                        // As the tests read the arguments, this writes a ground plane with
                        // altitude 0 and width 20.
                        scene.AddGroundPlane(0, 20);

                        scene.WriteToXML(scene_path);
                        mesh.WriteToFile(mesh_path);
                        Console.WriteLine("Wrote " + scene_path);
                        Console.WriteLine("Wrote " + mesh_path);

                        // Each lifecycle call below reports on standard error, as the renderer
                        // test checks.
                        using (var renderer = new Renderer(context))
                        {
                            renderer.InitializeWithScene(context, scene);
                            renderer.Start();
                            renderer.Pause();
                            renderer.Resume();
                            renderer.Stop();
                        }
                    }
                }
            }
        }
    }
}
